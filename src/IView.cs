/// <summary>
/// A menu screen that ViewsManager opens and closes, one at a time.
/// </summary>
public interface IView
{
    void Open();
    void Close();
}
