/*
 * Enumerates sixteen named image set choices, with Custom at value zero.
 */
namespace SELREREX.Web.UI.WebControls
{
    public enum TreeGridImageSet
    {
        Custom,
        XPFileExplorer,
        Msdn,
        WindowsHelp,
        Simple,
        Simple2,
        BulletedList,
        BulletedList2,
        BulletedList3,
        BulletedList4,
        Arrows,
        News,
        Contacts,
        Inbox,
        Events,
        Faq
    }
}
