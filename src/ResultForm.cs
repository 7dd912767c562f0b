/// <summary>
/// A single form field named result, posted through PostCommand, which reads public properties.
/// </summary>
public class ResultForm<T>
{
    public T result { get; private set; }

    public ResultForm(T result)
    {
        this.result = result;
    }
}
