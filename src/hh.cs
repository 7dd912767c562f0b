/// <summary>
/// A single form field named result, posted through PostCommand, which reads public properties.
/// </summary>
public class hh<T>
{
    public T result { get; private set; }

    public hh(T result)
    {
        this.result = result;
    }
}
