// IMethodEditorBase: what every kind of method editor host offers.
namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// A method editor that is instantiated on demand.
    /// </summary>
    public interface IMethodEditorBase
    {
        void Instantiate(SetupPreparationDelegate preparationDelegate);
    }
}
