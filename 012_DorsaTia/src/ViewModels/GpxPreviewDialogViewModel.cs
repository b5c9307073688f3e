/*
 * Holds the GPX text given to the constructor as a bindable property, so that setting it raises a
 * change notification. Through IWindowPersistance it reports a fixed name under which the dialog's
 * window state is stored.
 */
using System.Windows;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Command;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Controls;
using DorsaTia.Models;
using DorsaTia.Contracts;
using DorsaTia.Managers;
using DorsaTia.Extensions;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace DorsaTia.ViewModels
{
   public class GpxPreviewDialogViewModel : ViewModelBase, IWindowPersistance
   {
      private string gpxContent;

      public string GpxContent
      {
         get
         {
            return this.gpxContent;

         }

         set
         {
            this.SetProperty(ref this.gpxContent, value);
         }
      }

      string IWindowPersistance.PersistanceName => "GpxPreviewDialogViewModel";

      public GpxPreviewDialogViewModel(string gpxContent)
      {
         this.GpxContent = gpxContent;
      }
   }
}
