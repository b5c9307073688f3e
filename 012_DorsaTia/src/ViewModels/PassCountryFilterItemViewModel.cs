/*
 * Represents one country row in the pass country filter. Code, name, colour and pass count are
 * fixed after construction, and only the check state changes. Changing IsChecked from the UI
 * invokes the callback given by the owner, so the owner can re-run the filter. The constructor and
 * SetCheckedSilently set the state without that callback, which lets the owner set up or reset
 * many items without triggering a refilter for each one.
 */
using System;
using System.Windows.Media;
using GalaSoft.MvvmLight.Command;
using DorsaTia.Core.Gpx;
using DorsaTia.Managers;
using DorsaTia.Messages;
using Newtonsoft.Json;

namespace DorsaTia.ViewModels
{
   /// <summary>
   /// Ein Land im Pass-Landfilter: Checkbox, Ländername, Farbmuster, Anzahl der Pässe.
   /// </summary>
   public class PassCountryFilterItemViewModel : ViewModelBase
   {
      /// <summary>
      /// Called with no arguments after each real change of IsChecked, unless suppressed. It may be
      /// null.
      /// </summary>
      private readonly Action changedCallback;
      /// <summary>
      /// While true, IsChecked still raises PropertyChanged but skips changedCallback.
      /// </summary>
      private bool suppressCallback;
      private bool isChecked;

      public PassCountryFilterItemViewModel(string code, string name, string color, int count, bool isChecked, Action changedCallback)
      {
         this.Code = code;
         this.Name = name;
         this.Color = color;
         this.Count = count;
         this.changedCallback = changedCallback;

         // The initial state is set with the callback suppressed, so creating an item never
         // reports a change.
         this.suppressCallback = true;
         this.IsChecked = isChecked;
         this.suppressCallback = false;
      }

      public string Code { get; private set; }

      public string Name { get; private set; }

      public string Color { get; private set; }

      public int Count { get; private set; }

      public bool IsChecked
      {
         get
         {
            return this.isChecked;
         }

         set
         {
            // The callback only runs when SetProperty reports an actual change. Setting the same
            // value again does nothing.
            if (this.SetProperty(ref this.isChecked, value) &&
                this.suppressCallback == false && this.changedCallback != null)
            {
               this.changedCallback();
            }
         }
      }

      /// <summary>
      /// Setzt den Haken ohne den Änderungsrückruf.
      /// </summary>
      public void SetCheckedSilently(bool value)
      {
         // The UI binding still sees the new value through PropertyChanged, but the owner is not
         // called back.
         this.suppressCallback = true;
         this.IsChecked = value;
         this.suppressCallback = false;
      }
   }
}
