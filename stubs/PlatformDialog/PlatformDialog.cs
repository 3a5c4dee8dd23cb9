// Stand-in for the PlatformDialog plug-in (the device's native message box): the message is printed to the
// console; a submit-only box has one answer, given as soon as it is shown.
using System;

public static class PlatformDialog
{
    public enum Type { SubmitOnly }

    public static void Show(string message, Type type, Action onSubmit, Action onCancel = null)
    {
        Console.Error.WriteLine("Dialog: " + message);
        onSubmit?.Invoke();
    }
}
