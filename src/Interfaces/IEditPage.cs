namespace SolbeVan.Client.Interfaces;

/// <summary>
/// What every edit page offers: its error popups and the actions of its edit bars.
/// </summary>
public interface IEditPage
{
    bool HttpErrorHidden { get; set; }

    bool ImageErrorHidden { get; set; }

    void Back();

    void SaveAndReturn();

    void CheckForChanges();

    void SendToGarbage();
}
