/// <summary>
/// A single form field named req, posted through PostCommand, which reads public properties.
/// </summary>
public class hr<T>
{
    public T req { get; private set; }

    public hr(T req)
    {
        this.req = req;
    }
}
