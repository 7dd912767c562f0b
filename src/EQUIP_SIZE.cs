/// <summary>
/// Order matters: EquipCard picks its background by the value.
/// </summary>
public enum EQUIP_SIZE {
    S,
    M,
    L
}
