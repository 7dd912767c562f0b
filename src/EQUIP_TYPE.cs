/// <summary>
/// The four mounted types are 0 to 3 (PopupDetail loops over them); PROMOTER stays outside.
/// </summary>
public enum EQUIP_TYPE {
    ARMOR,
    RELOADER,
    SUSPENSION,
    TURRET,
    PROMOTER
}
