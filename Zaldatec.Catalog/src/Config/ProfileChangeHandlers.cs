/*
 * Delegate types behind IProfile's Changing and Changed events, each with its own arguments.
 */
namespace Zaldatec.Catalog.Config
{
    #region Delegates
    public delegate void ProfileChangedHandler(object sender, ProfileChangedArgs e);

    public delegate void ProfileChangingHandler(object sender, ProfileChangingArgs e);
    #endregion
}
