/*
 * Blurs the owner while a modal dialog is open and removes the blur when ShowDialog completes,
 * which happens only on close.
 */
using Avalonia.Controls;
using System;
using System.Threading.Tasks;

namespace TORVIFEN.Utils
{
    public static class WindowHelper
    {
        public static async Task ShowDialogWithBlur(Window parentWindow, Window dialogWindow)
        {
            BlurHelper.ApplyBlur(parentWindow);

            await dialogWindow.ShowDialog(parentWindow);

            BlurHelper.RemoveBlur(parentWindow);
        }
    }
}
