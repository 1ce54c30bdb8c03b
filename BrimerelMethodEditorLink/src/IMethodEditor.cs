// IMethodEditor: the method editor that IFramework creates.
namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// The method editor handed to the host, instantiated on demand.
    /// </summary>
    public interface IMethodEditor : IMethodEditorBase
    {
        void Instantiate(SetupPreparationDelegate preparationDelegate);
    }
}
