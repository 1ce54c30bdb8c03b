namespace Brimerel.MethodEditor.Link.Toolbox
{
    /// <summary>
    /// Hands out running numbers.
    /// </summary>
    public interface ICounter
    {
        int GetNext();
    }
}
