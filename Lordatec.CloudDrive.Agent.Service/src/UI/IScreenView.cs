namespace Lordatec.CloudDrive.Agent.Service.UI;

/// <summary>
/// The view that shows a screen; calls from outside the render context go through InvokeAsync.
/// </summary>
public interface IScreenView<in TScreen> where TScreen : IScreen
{
    void AttachModel(TScreen model);

    Task InvokeAsync(Func<Task> toInvoke);

    Task InvokeAsync(Action toInvoke);
}
