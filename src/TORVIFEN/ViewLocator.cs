using System;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using TORVIFEN.ViewModels;

namespace TORVIFEN;

/// <summary>
/// Находит представление для модели представления по имени: XxxViewModel - XxxView.
/// </summary>
public class ViewLocator : IDataTemplate
{
    public Control Build(object param)
    {
        if (param is null)
        {
            return null;
        }

        var name = param.GetType().FullName!.Replace("ViewModel", "View", StringComparison.Ordinal);
        var type = Type.GetType(name);

        if (type != null)
        {
            return (Control)Activator.CreateInstance(type)!;
        }

        return new TextBlock { Text = "Не найдено: " + name };
    }

    public bool Match(object data) => data is ViewModelBase;
}
