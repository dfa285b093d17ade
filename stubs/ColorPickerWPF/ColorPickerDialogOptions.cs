// Stand-in for the ColorPickerWPF package, which the package registry does not serve: only the
// members that WpfHairStudio calls, written from its callers.

namespace ColorPickerWPF.Code
{
    /// <summary>
    /// Options for ColorPickerWindow.ShowDialog. None is the plain dialog.
    /// </summary>
    public enum ColorPickerDialogOptions
    {
        None
    }
}
