using System.ComponentModel;
using PelraNex.Services.Storage;

namespace PelraNex;

/// <summary>
/// The current language and its texts. Views bind the indexer ({Binding [key]}), which is raised
/// again on a switch so every text on screen follows.
/// </summary>
public sealed class Loc : INotifyPropertyChanged
{
    public static Loc Instance { get; } = new();

    private AppLanguage _language;

    public event PropertyChangedEventHandler? PropertyChanged;
    public event EventHandler? LanguageChanged;

    public AppLanguage Language
    {
        get => _language;
        set
        {
            if (_language == value) return;
            _language = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Language)));
            LanguageChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public string this[string key] => T(key);

    public static string T(string key, params object?[] args)
    {
        var text = Strings.Get(key, Instance.Language);
        return args.Length == 0 ? text : string.Format(text, args);
    }
}
