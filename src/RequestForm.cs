/// <summary>
/// A single form field named req, posted through PostCommand, which reads public properties.
/// </summary>
public class RequestForm<T>
{
    public T req { get; private set; }

    public RequestForm(T req)
    {
        this.req = req;
    }
}
