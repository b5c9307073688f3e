/*
 * Dialog state for bulk-editing points of interest: it sets description and comment and fills in
 * address, elevation, road info and street-side images from resolvers. The constructor picks a
 * mode from the selection: one POI loads its fields into the dialog, several are kept as a list,
 * and none leaves both unset. Two commands share the option flags. The all-POIs command works on
 * the list or a whole category from the database and saves once at the end, while the
 * selected-POIs command saves after each POI. Both show a wait cursor and a cancellable progress
 * window, and call CloseAction only when no exception escapes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

using DorsaTia.Commands;
using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.Routing;
using DorsaTia.Views;

using Resources = DorsaTia.Properties.Resources;
using Settings = DorsaTia.Properties.Settings;
using LicenseManager = DorsaTia.Managers.LicenseManager;


namespace DorsaTia.ViewModels
{
   public class ValidatePOIsDialogViewModel : ViewModelBase
   {
      #region Private fields

      private POICategory _poiCategory;
      private POI         _poi;
      private string      _description;
      private string      _comment;
      private bool        _isModifyDescriptionEnabled;
      private bool        _isModifyCommentEnabled;
      private bool        _isValidateAddressEnabled;
      private bool        _isValidateElevationEnabled;
      private bool        _isValidateRoadInfoEnabled;
      private bool        _isFindStreetSideImagesEnabled;

      private ICommand _validateAllPOIsCommand;
      private ICommand _validateSelectedPOIsCommand;
      private ICommand _clearDescriptionCommand;
      private ICommand _clearCommentCommand;

      #endregion

      #region Public properties

      /// <summary>
      /// Invoked without a null check at the end of both validate commands.
      /// </summary>
      public Action CloseAction { get; set; }

      #endregion

      #region Private properties

      private MainViewModel MainViewModel { get; }

      private POIType EmptyType { get; } = new POIType();

      #endregion

      #region Constructors

      /// <summary>
      /// With exactly one POI the dialog starts from that POI's category, description and comment.
      /// With more than one, only POIs is set and POICategory stays null, so the validate-all
      /// command is disabled until a category is picked. A null or empty list sets nothing.
      /// </summary>
      public ValidatePOIsDialogViewModel(MainViewModel mainViewModel, List<POI> selectedPOIs)
      {
         MainViewModel = mainViewModel;

         if (selectedPOIs != null && selectedPOIs.Count == 1)
         {
            POI         = selectedPOIs.First();
            POICategory = POI.POICategory;
            Description = POI.Description;
            Comment     = POI.Comment;
         }
         else if (selectedPOIs != null && selectedPOIs.Count > 1)
         {
            POIs = selectedPOIs;
         }
      }

      #endregion

      #region Overrides

      public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
      {
         base.OnPropertyChanged(propertyName);
      }

      #endregion

      #region POI

      /// <summary>
      /// Builds a fresh list from the database on every read.
      /// </summary>
      public List<POICategory> POICategories => MainViewModel.DB.POICategories.ToList();

      public POICategory POICategory
      {
         get => _poiCategory;
         set => SetProperty(ref _poiCategory, value);
      }

      public POI POI
      {
         get => _poi;
         set
         {
            // HasPOI is computed from _poi, so its change is raised by hand after the field is
            // set.
            SetProperty(ref _poi, value);
            OnPropertyChanged(nameof(HasPOI));
         }
      }

      public bool HasPOI => _poi != null;

      public List<POI> POIs { get; }

      /// <summary>
      /// True only for a multi-selection; a single selected POI is held in POI instead.
      /// </summary>
      public bool HasPOIs => POIs != null && POIs.Any();

      public string Description
      {
         get => _description;
         set => SetProperty(ref _description, value);
      }

      public string Comment
      {
         get => _comment;
         set => SetProperty(ref _comment, value);
      }

      public bool IsModifyDescriptionEnabled
      {
         get => _isModifyDescriptionEnabled;
         set => SetProperty(ref _isModifyDescriptionEnabled, value);
      }

      public bool IsModifyCommentEnabled
      {
         get => _isModifyCommentEnabled;
         set => SetProperty(ref _isModifyCommentEnabled, value);
      }

      public bool IsValidateAddressEnabled
      {
         get => _isValidateAddressEnabled;
         set => SetProperty(ref _isValidateAddressEnabled, value);
      }

      public bool IsValidateElevationEnabled
      {
         get => _isValidateElevationEnabled;
         set => SetProperty(ref _isValidateElevationEnabled, value);
      }

      public bool IsValidateRoadInfoEnabled
      {
         get => _isValidateRoadInfoEnabled;
         set => SetProperty(ref _isValidateRoadInfoEnabled, value);
      }

      public bool IsFindStreetSideImagesEnabled
      {
         get => _isFindStreetSideImagesEnabled;
         set => SetProperty(ref _isFindStreetSideImagesEnabled, value);
      }

      #endregion

      #region Validate all POIs

      /// <summary>
      /// Created once and cached. It can execute only when a category is chosen, because the
      /// handler's category filter reads POICategory.Id.
      /// </summary>
      public ICommand ValidateAllPOIsCommand => _validateAllPOIsCommand ?? (_validateAllPOIsCommand = new CommandHandler(() => ExecuteValidateAllPOIsCommand(), () => POICategory != null));

      private async void ExecuteValidateAllPOIsCommand()
      {
         // In the free edition the command continues only if ShowGoPro returns true.
         if (LicenseManager.Current.IsFreeEdition && !EditionHelper.ShowGoPro(MainViewModel.GetMainWindow()))
         {
            return;
         }

         var wayPointResolver = new WayPointResolver();

         try
         {
            Mouse.OverrideCursor = Cursors.Wait;

            // A multi-selection is used as is. Otherwise every POI in the chosen category is
            // processed, so a single selected POI leads to its whole category being validated.
            var pois = HasPOIs ? POIs : MainViewModel.DB.POIs.Where(p => p.POICategoryId == POICategory.Id).ToList();

            if (pois.Any())
            {
               int index = 0, count = pois.Count;

               // The progress total adds one step per POI for each of elevation and road info; for
               // example, 10 POIs with both enabled give a total of 30.
               if (IsValidateElevationEnabled) count += pois.Count;
               if (IsValidateRoadInfoEnabled) count  += pois.Count;

               // ReSharper disable ExplicitCallerInfoArgument
               ProgressInfoManager.Current.Open(View, 0, count, 0, string.Empty, null, "ExecuteValidateAllPOIsCommand");

               // Cancellation is checked before each POI. Text edits apply to every POI, but
               // address and road info need both coordinates present and valid.
               foreach (var poi in pois)
               {
                  ProgressInfoManager.Current.ReportProgress($"{Resources.Progress_ProcessingPOIs} {index++}/{count}", "ExecuteValidateAllPOIsCommand");

                  if (ProgressInfoManager.Current.IsCancellationRequested) break;

                  if (IsModifyDescriptionEnabled) poi.Description = Description;
                  if (IsModifyCommentEnabled) poi.Comment         = Comment;

                  if (poi.Latitude.HasValue && poi.Longitude.HasValue && poi.Latitude.Value.IsValid() && poi.Longitude.Value.IsValid())
                  {
                     if (IsValidateAddressEnabled)
                     {
                        // A null or empty result triggers exactly one retry.
                        poi.Address = await wayPointResolver.TryFindLocationAddressAsync(poi.Latitude.Value, poi.Longitude.Value);

                        if (string.IsNullOrEmpty(poi.Address))
                        {
                           // Create small delay to prevent "Too Many Requests" error.
                           Thread.Sleep(1000);

                           poi.Address = await wayPointResolver.TryFindLocationAddressAsync(poi.Latitude.Value, poi.Longitude.Value);
                        }
                     }

                     if (IsValidateRoadInfoEnabled && !IsModifyCommentEnabled)
                     {
                        // Road info writes the comment here only when no comment from the dialog
                        // is being applied.
                        ProcessSnappedPoint(await WayPointResolver.SnapPointToRoadAsync(poi.GetLocation()), poi);
                     }

                  }
               }

               // Elevation runs whenever the elevation option is checked.
               if (IsValidateElevationEnabled)
               {
                  // Elevation is requested for the whole list, including POIs skipped above for
                  // bad coordinates, in the batches from BatchWithTail(80). The index carries on
                  // from the first loop and grows by each batch's size, and cancellation is
                  // checked after each batch.
                  foreach (var batch in pois.BatchWithTail(80))
                  {
                     index += batch.Count();
                     ProgressInfoManager.Current.ReportProgress($"{Resources.Progress_ProcessingPOIs} {index}/{count}", index, count, "ExecuteValidateAllPOIsCommand");

                     await ElevationResolver.GetElevationDataAsync(batch.ToList());

                     if (ProgressInfoManager.Current.IsCancellationRequested) break;
                  }
               }

               // A cancelled run never reaches SaveChanges, the only save in this command.
               if (!ProgressInfoManager.Current.IsCancellationRequested)
               {
                  // Save changes to POIs.
                  MainViewModel.DB.SaveChanges();
               }
            }

            // Reached only when nothing threw; on error the dialog stays open and shows the
            // message.
            CloseAction();
         }
         catch (Exception exception)
         {
            // The progress window and cursor are reset here before the message box is shown.
            ProgressInfoManager.Current.Close(false, "ExecuteValidateAllPOIsCommand");
            Mouse.OverrideCursor = Cursors.Arrow;

            MessageDialog.Show(exception.Message);
         }
         finally
         {
            ProgressInfoManager.Current.Close(false, "ExecuteValidateAllPOIsCommand");
            Mouse.OverrideCursor = Cursors.Arrow;
         }
      }

      #endregion

      #region Validate selected POIs

      /// <summary>
      /// Executable whenever the dialog was opened with a selection, single or multiple.
      /// </summary>
      public ICommand ValidateSelectedPOIsCommand => _validateSelectedPOIsCommand ?? (_validateSelectedPOIsCommand = new CommandHandler(async () => await ExecuteValidateSelectedPOIsCommand(), () => HasPOI || HasPOIs));

      private async Task ExecuteValidateSelectedPOIsCommand()
      {
         try
         {
            Mouse.OverrideCursor = Cursors.Wait;

            // A single POI is validated directly with no progress window; several go through a
            // cancellable progress loop.
            if (HasPOI)
            {
               await ValidatePOIAsync(POI);
            }
            else if (HasPOIs)
            {
               int index = 0, count = POIs.Count;

               // ReSharper disable ExplicitCallerInfoArgument
               ProgressInfoManager.Current.Open(View, 0, count, 0, string.Empty, null, "ExecuteValidateSelectedPOIsCommand");

               foreach (var poi in POIs)
               {
                  ProgressInfoManager.Current.ReportProgress($"{Resources.Progress_ProcessingPOIs} {index++}/{count}", "ExecuteValidateSelectedPOIsCommand");

                  // Checked before each POI. POIs already processed stay saved, because
                  // ValidatePOIAsync saves each one.
                  if (ProgressInfoManager.Current.IsCancellationRequested) break;

                  await ValidatePOIAsync(poi);
               }
            }

            CloseAction();
         }
         catch (Exception exception)
         {
            ProgressInfoManager.Current.Close(false, "ExecuteValidateSelectedPOIsCommand");
            Mouse.OverrideCursor = Cursors.Arrow;

            MessageDialog.Show(exception.Message);
         }
         finally
         {
            ProgressInfoManager.Current.Close(false, "ExecuteValidateSelectedPOIsCommand");
            Mouse.OverrideCursor = Cursors.Arrow;
         }
      }

      /// <summary>
      /// Applies every enabled option to one POI and saves at once. Unlike the all-POIs path, the
      /// address lookup only checks that the coordinates are present and has no retry, and
      /// elevation is requested for this single POI.
      /// </summary>
      private async Task ValidatePOIAsync(POI poi)
      {
         if (IsModifyDescriptionEnabled) poi.Description = Description;
         if (IsModifyCommentEnabled) poi.Comment         = Comment;

         if (IsValidateAddressEnabled && poi.Latitude.HasValue && poi.Longitude.HasValue)
         {
            var wayPointResolver = new WayPointResolver();
            poi.Address = await wayPointResolver.TryFindLocationAddressAsync(poi.Latitude.Value, poi.Longitude.Value);
         }

         if (IsValidateElevationEnabled)
         {
            await ElevationResolver.GetElevationDataAsync(new List<POI> { poi });
         }

         // This path suppresses road info when the comment is being modified, as the all-POIs
         // path does.
         if (IsValidateRoadInfoEnabled && !IsModifyCommentEnabled)
         {
            ProcessSnappedPoint(await WayPointResolver.SnapPointToRoadAsync(poi.GetLocation()), poi);
         }

         // A street-side image is fetched only if the POI's attachment file does not exist yet.
         // Success is judged by whether a file now exists at the new path named after the POI's
         // GUID, not by the returned value. On success the attachment points to that file and
         // WebSite takes the returned URI; otherwise WebSite is cleared.
         if (IsFindStreetSideImagesEnabled && !DatabaseFileHelper.Exists(DatabaseFileKind.POI, poi.Attachment))
         {
            var pathName      = DatabaseFileHelper.GetPathForNewFile(DatabaseFileKind.POI, $"{poi.GUID}.jpg");
            var mapServiceUri = StreetSideImageHelper.TryFindStreetSideImage(poi.GetLocation(), pathName, 1, 0, 0);

            if (File.Exists(pathName))
            {
               poi.Attachment = DatabaseFileHelper.ToAttachmentValue(pathName);
               poi.WebSite    = mapServiceUri;
            }
            else
            {
               poi.WebSite = null;
            }
         }

         // Save changes to POI.
         MainViewModel.DB.SaveChanges();
      }

      /// <summary>
      /// Writes road info into the POI's comment. A name with a speed limit gives "Name - &lt;speed
      /// limit text&gt;: 50 &lt;unit&gt;", a limit alone gives the same text without the name, and
      /// a name alone gives just the name. A null point, or one with neither value, leaves the
      /// comment unchanged.
      /// </summary>
      public static void ProcessSnappedPoint(SnappedPoint snappedPoint, POI poi)
      {
         if (snappedPoint != null)
         {
            // Set road information in POI comment.
            if (!string.IsNullOrEmpty(snappedPoint.Name) && snappedPoint.SpeedLimit.HasValue)
            {
               poi.Comment = $"{snappedPoint.Name} - {Resources.Text_SpeedLimit}: {snappedPoint.SpeedLimit} {Settings.Default.AverageDrivingSpeedUnit}";
            }
            else if (string.IsNullOrEmpty(snappedPoint.Name) && snappedPoint.SpeedLimit.HasValue)
            {
               poi.Comment = $"{Resources.Text_SpeedLimit}: {snappedPoint.SpeedLimit} {Settings.Default.AverageDrivingSpeedUnit}";
            }
            else if (!string.IsNullOrEmpty(snappedPoint.Name))
            {
               poi.Comment = snappedPoint.Name ?? "";
            }
         }
      }

      #endregion

      #region Clear description

      /// <summary>
      /// Always executable. It sets Description to null, which is then written to each POI when
      /// modify-description is enabled.
      /// </summary>
      public ICommand ClearDescriptionCommand => _clearDescriptionCommand ?? (_clearDescriptionCommand = new CommandHandler(() => ExecuteClearDescriptionCommand(), () => true));

      private void ExecuteClearDescriptionCommand()
      {
         Description = null;
      }

      #endregion

      #region Clear comment

      /// <summary>
      /// Always executable; it sets Comment to null in the same way.
      /// </summary>
      public ICommand ClearCommentCommand => _clearCommentCommand ?? (_clearCommentCommand = new CommandHandler(() => ExecuteClearCommentCommand(), () => true));

      private void ExecuteClearCommentCommand()
      {
         Comment = null;
      }

      #endregion
   }
}
