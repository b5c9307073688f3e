/*
 * Holds the bindable state of one map pushpin: an item type, a template name, an identifier
 * string, a map Location and three flags for delete, open and preview. Its only behaviour is
 * ShowDetailsCommand, which broadcasts this view model through the default MvvmLight messenger, so
 * the code that shows details needs no direct reference to the pushpin.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Maps.MapControl.WPF;
using System;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.Messages;

namespace DorsaTia.ViewModels
{
  public class PushpinViewModel : ViewModelBase
  {
    #region Variables

    private Type itemType;

    private string templateName;

    private string guid;

    private Location location;
    private bool isDeleteEnabled;
    private bool isOpenEnabled;
    private bool isPreviewItem;

    private ICommand showDetailsCommand;
    #endregion

    #region Properties

    public Type ItemType
    {
      get => itemType;
      set => SetProperty(ref itemType, value);
    }

    public string TemplateName
    {
      get => templateName;
      set => SetProperty(ref templateName, value);
    }

    public string GUID
    {
      get => guid;
      set => SetProperty(ref guid, value);
    }

    public Location Location
    {
      get => location;
      set => SetProperty(ref location, value);
    }

    public bool IsDeleteEnabled
    {
      get => isDeleteEnabled;
      set => SetProperty(ref isDeleteEnabled, value);
    }

    public bool IsOpenEnabled
    {
      get => isOpenEnabled;
      set => SetProperty(ref isOpenEnabled, value);
    }

    public bool IsPreviewItem
    {
      get => isPreviewItem;
      set => SetProperty(ref isPreviewItem, value);
    }

    #endregion

    #region Commands

    #region ShowDetailsCommand

    public ICommand ShowDetailsCommand
    {
      // Built on the first read and kept in the field, so every binding gets the same command
      // instance. The second delegate returns true, so the command's availability never depends on
      // the pushpin's state.
      get => showDetailsCommand ?? (showDetailsCommand = new CommandHandler(() => ExecuteShowDetailsCommand(), () => true));
    }

    private void ExecuteShowDetailsCommand()
    {
      // The message carries a reference to this view model itself, and nothing here waits for or
      // checks whether any recipient is registered.
      Messenger.Default.Send(new ShowPushpinDetailsMessage(this));
    }

    #endregion

    #endregion
  }
}
