/*
 * Carries one network check's state for a bound view. IsChecking, Result and Desc raise
 * PropertyChanged on each set, while Title is a plain property with no notice.
 */
using System.ComponentModel;

namespace TeltaDex.Modules.Settings.Models;

public class NetStatusInfo : INotifyPropertyChanged
{
    /// <summary>
    /// Starts true, so a new item reads as still checking until code sets it to false.
    /// </summary>
    private bool _isChecking = true;
    /// <summary>
    /// Starts null, and the nullable type lets it hold a third state besides true and false.
    /// </summary>
    private bool? _result;
    private string _desc;

    public event PropertyChangedEventHandler? PropertyChanged;

    public bool IsChecking
    {
        get
        {
            return _isChecking;
        }

        set
        {
            _isChecking = value;
            RaisePropertyChanged("IsChecking");
        }
    }

    public bool? Result
    {
        get
        {
            return _result;
        }

        set
        {
            _result = value;
            RaisePropertyChanged("Result");
        }
    }

    public string Title { get; set; }

    public string Desc
    {
        get
        {
            return _desc;
        }

        set
        {
            _desc = value;
            RaisePropertyChanged("Desc");
        }
    }

    /// <summary>
    /// The setters pass their names as string literals, so renaming a property means changing its
    /// string too.
    /// </summary>
    public void RaisePropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
