/*
 * Keeps a list of named progress jobs and exposes the first, second and last of them as flat
 * properties that a view can bind to. Callers Open a job by name, adjust it through the Set,
 * Increment and Get methods, and Close it. Each change that finds its job ends in Refresh, which
 * re-announces all slot properties, because ProgressInstance raises no change events of its own.
 * Jobs are matched by InstanceName, and where several share a name the first one wins, except in
 * Close, which removes them all.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace DorsaTia.ViewModels
{
    /// <summary>
    /// A plain mutable record for one job: editing it notifies nothing, so code that changes one
    /// must call Refresh afterwards. Nothing keeps Value between Minimum and Maximum.
    /// </summary>
    public class ProgressInstance
    {
        public string InstanceName { get; set; }
        public int Minimum { get; set; }
        public int Maximum { get; set; }
        public int Value { get; set; }
        public string Text { get; set; }
    }

    public class ProgressInfoViewModel : ViewModelBase
    {
        private ObservableCollection<ProgressInstance> instanceStack;

        /// <summary>
        /// Created on first read, so the getter never returns null and every member can use it
        /// without a check. The list order is the order in which jobs were opened.
        /// </summary>
        public ObservableCollection<ProgressInstance> InstanceStack
        {
            get
            {
                if (instanceStack == null)
                    instanceStack = new ObservableCollection<ProgressInstance>();

                return instanceStack;
            }
        }

        private void InstanceStack_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
        }

        public ProgressInfoViewModel()
        {
        }

        /// <summary>
        /// Updates the first job with this name; an unknown name changes nothing and skips Refresh.
        /// The other Set methods follow the same guard-then-First pattern.
        /// </summary>
        internal void SetProgressMinimum(int minimum, string instanceName)
        {
            if (InstanceStack.Any(i => i.InstanceName == instanceName))
            {
                InstanceStack.First(i => i.InstanceName == instanceName).Minimum = minimum;
                Refresh();
            }
        }

        internal void SetProgressMaximum(int maximum, string instanceName)
        {
            if (InstanceStack.Any(i => i.InstanceName == instanceName))
            {
                InstanceStack.First(i => i.InstanceName == instanceName).Maximum = maximum;
                Refresh();
            }
        }

        internal void SetProgressValue(int value, string instanceName)
        {
            if (InstanceStack.Any(i => i.InstanceName == instanceName))
            {
                InstanceStack.First(i => i.InstanceName == instanceName).Value = value;
                Refresh();
            }
        }

        internal void SetProgressText(string text, string instanceName)
        {
            if (InstanceStack.Any(i => i.InstanceName == instanceName))
            {
                InstanceStack.First(i => i.InstanceName == instanceName).Text = text;
                Refresh();
            }
        }

        /// <summary>
        /// Announces every derived slot property at once, since opening or closing any job can
        /// shift which job sits in slot 2 or slot 3.
        /// </summary>
        private void Refresh()
        {
            OnPropertyChanged(nameof(ProgressText));
            OnPropertyChanged(nameof(ProgressText2));

            OnPropertyChanged(nameof(ProgressMinimum1));
            OnPropertyChanged(nameof(ProgressMinimum2));
            OnPropertyChanged(nameof(ProgressMinimum3));

            OnPropertyChanged(nameof(ProgressMaximum1));
            OnPropertyChanged(nameof(ProgressMaximum2));
            OnPropertyChanged(nameof(ProgressMaximum3));

            OnPropertyChanged(nameof(ProgressValue1));
            OnPropertyChanged(nameof(ProgressValue2));
            OnPropertyChanged(nameof(ProgressValue3));

            OnPropertyChanged(nameof(IsInstanceActive2));
            OnPropertyChanged(nameof(IsInstanceActive3));
        }

        /// <summary>
        /// Advances the named job by one and refreshes the slots.
        /// </summary>
        public void IncrementProgressValue(string instanceName)
        {
            if (InstanceStack.Any(i => i.InstanceName == instanceName))
            {
                InstanceStack.First(i => i.InstanceName == instanceName).Value++;
                Refresh();
            }
            else if (InstanceStack.Any())
            {
                // With no job of that name, the most recently opened job is advanced instead; e.g.
                // with jobs [Load, Parse], IncrementProgressValue("Save") raises Parse.Value by
                // one. Only an empty list makes the call do nothing.
                InstanceStack.Last().Value++;
                Refresh();
            }
        }

        public void IncrementProgressMaximum(int value, string instanceName)
        {
            if (InstanceStack.Any(i => i.InstanceName == instanceName))
            {
                // Adds to the current Maximum, so a negative value shrinks the range; e.g. a
                // Maximum of 10 plus 5 gives 15.
                InstanceStack.First(i => i.InstanceName == instanceName).Maximum = InstanceStack.First(i => i.InstanceName == instanceName).Maximum + value;
                Refresh();
            }
        }

        /// <summary>
        /// A new name is appended at the end, so it becomes slot 1 in an empty list, slot 2 after
        /// exactly one job, and the last-job slot in any list of two or more.
        /// </summary>
        public void Open(string text, int minimum, int maximum, int value, string instanceName)
        {
            if (!InstanceStack.Any(i => i.InstanceName == instanceName))
            {
                InstanceStack.Add(new ProgressInstance() { Text = text, Minimum = minimum, Maximum = maximum, Value = value, InstanceName = instanceName });
            }
            else
            {
                // Reopening an existing name resets its Minimum, Maximum and Value but keeps its
                // old Text.
                var Instance = InstanceStack.FirstOrDefault(i => i.InstanceName == instanceName);
                if (Instance != null)
                {
                    Instance.Value = value;
                    Instance.Minimum = minimum;
                    Instance.Maximum = maximum;
                    Instance.Value = value;
                }
            }

            Refresh();
        }

        public void Close(string instanceName)
        {
            // The matches are copied with ToList before removal, because removing items from
            // InstanceStack while the Where query is still enumerating it would throw
            // InvalidOperationException. Refresh runs even when nothing matched.
            var Instances = InstanceStack.Where(i => i.InstanceName == instanceName).ToList();
            if (Instances != null)
            {
                foreach (var i in Instances)
                {
                    InstanceStack.Remove(i);
                }
            }

            Refresh();
        }

        /// <summary>
        /// Reads the value of the job with that name; an unknown name gives 0.
        /// </summary>
        public int GetProgressValue(string instanceName)
        {
            var Instance = InstanceStack.FirstOrDefault(i => i.InstanceName == instanceName);
            if (Instance != null)
            {
                return Instance.Value;
            }
            return 0;
        }

        /// <summary>
        /// Uses the same lookup as GetProgressValue; an unknown name gives 0, not the default of
        /// 100 that slots 1 and 2 report.
        /// </summary>
        public int GetProgressMaximum(string instanceName)
        {
            var Instance = InstanceStack.FirstOrDefault(i => i.InstanceName == instanceName);
            if (Instance != null)
            {
                return Instance.Maximum;
            }
            return 0;
        }

        /// <summary>
        /// Slot 1 is the earliest job still open; with no jobs its text is null.
        /// </summary>
        public string ProgressText
        {
            get
            {
                var Instance = InstanceStack.FirstOrDefault();
                if (Instance != null)
                {
                    return Instance.Text;
                }
                return null;
            }
        }

        /// <summary>
        /// Slot 2 is the job at index 1, that is, the second job still open; with fewer than two
        /// jobs it gives null.
        /// </summary>
        public string ProgressText2
        {
            get
            {
                if (InstanceStack != null && InstanceStack.Count >= 2)
                {
                    var Instance = InstanceStack.Skip(1).FirstOrDefault();
                    if (Instance != null)
                    {
                        return Instance.Text;
                    }
                }
                return null;
            }
        }

        public int ProgressMinimum1
        {
            get
            {
                var Instance = InstanceStack.FirstOrDefault();
                if (Instance != null)
                {
                    return Instance.Minimum;
                }
                return 0;
            }
        }

        /// <summary>
        /// With no job, slots 1 and 2 report a maximum of 100, while slot 3 reports 0.
        /// </summary>
        public int ProgressMaximum1
        {
            get
            {
                var Instance = InstanceStack.FirstOrDefault();
                if (Instance != null)
                {
                    return Instance.Maximum;
                }
                return 100;
            }
        }

        public int ProgressValue1
        {
            get
            {
                var Instance = InstanceStack.FirstOrDefault();
                if (Instance != null)
                {
                    return Instance.Value;
                }
                return 0;
            }
        }

        public int ProgressMinimum2
        {
            get
            {
                var Instance = InstanceStack.ElementAtOrDefault(1);
                if (Instance != null)
                {
                    return Instance.Minimum;
                }
                return 0;
            }
        }

        public int ProgressMaximum2
        {
            get
            {
                var Instance = InstanceStack.ElementAtOrDefault(1);
                if (Instance != null)
                {
                    return Instance.Maximum;
                }
                return 100;
            }
        }

        public int ProgressValue2
        {
            get
            {
                var Instance = InstanceStack.ElementAtOrDefault(1);
                if (Instance != null)
                {
                    return Instance.Value;
                }
                return 0;
            }
        }

        /// <summary>
        /// Slot 3 reads the last job, not the one at index 2. With one job it repeats slot 1, and
        /// with two it repeats slot 2. With four jobs [A, B, C, D] it shows D, and C appears in no
        /// slot.
        /// </summary>
        public int ProgressMinimum3
        {
            get
            {
                var Instance = InstanceStack.LastOrDefault();
                if (Instance != null)
                {
                    return Instance.Minimum;
                }
                return 0;
            }
        }

        public int ProgressMaximum3
        {
            get
            {
                var Instance = InstanceStack.LastOrDefault();
                if (Instance != null)
                {
                    return Instance.Maximum;
                }
                return 0;
            }
        }

        public int ProgressValue3
        {
            get
            {
                var Instance = InstanceStack.LastOrDefault();
                if (Instance != null)
                {
                    return Instance.Value;
                }
                return 0;
            }
        }

        /// <summary>
        /// Slot 2 counts as active from two jobs on and slot 3 from three jobs on. From three jobs
        /// on, the last job differs from both slot 1 and slot 2.
        /// </summary>
        public bool IsInstanceActive2
        {
            get
            {
                return InstanceStack.Count() >= 2;
            }
        }

        public bool IsInstanceActive3
        {
            get
            {
                return InstanceStack.Count() >= 3;
            }
        }
    }
}
