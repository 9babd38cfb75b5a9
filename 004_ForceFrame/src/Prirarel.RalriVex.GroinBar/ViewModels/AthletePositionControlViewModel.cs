/*
 * Lets a user search, pick and reset to exercise defaults four athlete positions for a groin bar
 * test (foot, bar, paddle and rotation), keeping each pick in step with a shared
 * GroinBarTestContext. The context's position lists and ExerciseConfig arrive through observed
 * properties, and search text filters each list into a Filtered collection. A pick is written back
 * to the context, which yields a device position string that is published through the event
 * aggregator. Position changes made by the context itself are copied back into the selected
 * properties, so selection travels both ways. Opening one of the four expander sections closes the
 * others.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Serilog;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Extensions;
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.GroinBar.ViewModels {
    internal class AthletePositionControlViewModel : BindableBase {
        // --------------------------------------------------------------------
        #region | Constructors |

        public AthletePositionControlViewModel() {
            // Creates only the state the view binds to directly, plus AddCommand; the Available,
            // Filtered and visibility properties and the default commands stay null unless the
            // injecting constructor below runs after this one.
            this.IsFootPositionExpanded = new ReactivePropertySlim<bool>(false);
            this.IsBarPositionExpanded = new ReactivePropertySlim<bool>(false);
            this.IsPaddlePositionExpanded = new ReactivePropertySlim<bool>(false);
            this.IsRotationPositionExpanded = new ReactivePropertySlim<bool>(false);
            // Search texts start null, which each filter treats like blank text, answering with
            // the full available list.
            this.FootPositionSearchText = new ReactivePropertySlim<string>();
            this.BarPositionSearchText = new ReactivePropertySlim<string>();
            this.PaddlePositionSearchText = new ReactivePropertySlim<string>();
            this.RotationPositionSearchText = new ReactivePropertySlim<string>();
            this.SelectedFootPosition = new ReactivePropertySlim<FootPositionWithImage>();
            this.SelectedBarPosition = new ReactivePropertySlim<BarPosition>();
            this.SelectedPaddlePosition = new ReactivePropertySlim<PaddlePosition>();
            this.SelectedRotationPosition = new ReactivePropertySlim<RotationPosition>();
            // AddCommand is the only command that exists after the parameterless constructor
            // alone.
            this.AddCommand = new DelegateCommand(this.AddNewPlayerPosition);
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so every reactive property already exists
        /// when the pipelines below subscribe to it.
        /// </summary>
        public AthletePositionControlViewModel(IEventAggregator eventAggregator,
                                               GroinBarTestContext groinBarTrainingContext,
                                               IRegionManager regionManager) : this() {
            this.eventAggregator = eventAggregator;
            this.groinBarTrainingContext = groinBarTrainingContext;
            this.regionManager = regionManager;

            // ObserveProperty with true pushes the context's current list at once, so this
            // property holds a value before any handler is attached. It updates whenever the
            // context raises PropertyChanged for FootPositions.
            this.AvailableFootPositions =
                this.groinBarTrainingContext.ObserveProperty(t => t.FootPositions, true)
                    .ToReadOnlyReactivePropertySlim();

            // The filter below listens only to the search text, so a new available list would not
            // rebuild it by itself; this handler re-pushes the current search text so the filtered
            // list is recomputed from the new collection.
            this.AvailableFootPositions.PropertyChanged += this.NotifyFilteredFootPositions;

            // The initial selection is copied from the context before the write-back handler is
            // attached on the next line, so construction writes nothing back to the context and
            // publishes no position event.
            this.SelectedFootPosition.Value = this.groinBarTrainingContext.FootPosition;
            this.SelectedFootPosition.PropertyChanged += this.SelectedPositionChanged_Handler;

            // Because the search property pushes its current value when subscribed, the filtered
            // list is computed once here during construction and again on every text change or
            // forced notify.
            this.FilteredFootPositions =
                this.FootPositionSearchText.Select(s => {
                                                       // Non-blank text is compared after lowering both
                                                       // sides and matched as a substring of each item's
                                                       // ToString(), so "LEFT" and "left" both match an
                                                       // item whose text contains "Left".
                                                       if (!string.IsNullOrEmpty(s) &&
                                                           !string.IsNullOrWhiteSpace(s)) {
                                                           // A match builds a new ObservableCollection
                                                           // instance, so the filtered property changes on
                                                           // every non-blank search and its PropertyChanged
                                                           // handler runs each time.
                                                           return
                                                               new ObservableCollection<FootPositionWithImage>(this.AvailableFootPositions.Value.Where(f => f.ToString()
                                                                                                                                                             .ToLower()
                                                                                                                                                             .Contains(s.ToLower())));
                                                       }

                                                       // Null, empty or whitespace-only text returns the
                                                       // same instance as AvailableFootPositions, not a
                                                       // copy; if that is null the filtered value is null
                                                       // too, which the handlers guard with ?.
                                                       return this.AvailableFootPositions.Value;
                                                   })
                                .ToReadOnlyReactivePropertySlim();
            // After each recompute, this handler tries to point the selection at the matching item
            // of the new list.
            this.FilteredFootPositions.PropertyChanged += this.FilteredFootPositions_PropertyChanged;

            // A null ExerciseConfig counts as visible, so the foot section shows until a config
            // explicitly turns FootPositionVisible off.
            this.IsFootVisible = this.groinBarTrainingContext
                                     .ObserveProperty(c => c.ExerciseConfig, true)
                                     .Select(c => c == null || c.FootPositionVisible)
                                     .ToReadOnlyReactivePropertySlim();

            // --------------------------------------------------------------------
            this.AvailableBarPositions =
                this.groinBarTrainingContext.ObserveProperty(t => t.BarPositions, true)
                    .ToReadOnlyReactivePropertySlim();

            this.AvailableBarPositions.PropertyChanged += this.NotifyFilteredBarPositions;

            // The bar section repeats the foot order: seed the selection from the context, then
            // attach the write-back handler, so seeding publishes nothing.
            this.SelectedBarPosition.Value = this.groinBarTrainingContext.BarPosition;
            this.SelectedBarPosition.PropertyChanged += this.SelectedPositionChanged_Handler;

            this.FilteredBarPositions =
                this.BarPositionSearchText.Select(s => {
                                                      // Bar items are matched on their Position text
                                                      // rather than on ToString(); the same blank-text
                                                      // rule and case-insensitive substring match apply.
                                                      if (!string.IsNullOrEmpty(s) &&
                                                          !string.IsNullOrWhiteSpace(s)) {
                                                          return
                                                              new ObservableCollection<BarPosition>(this.AvailableBarPositions.Value.Where(t => t.Position
                                                                                                                                                 .ToLower()
                                                                                                                                                 .Contains(s.ToLower())));
                                                      }

                                                      return this.AvailableBarPositions.Value;
                                                  })
                                .ToReadOnlyReactivePropertySlim();
            // Re-points the bar selection at its item in each recomputed filtered list.
            this.FilteredBarPositions.PropertyChanged += this.FilteredBarPositions_PropertyChanged;

            this.IsBarVisible = this.groinBarTrainingContext
                                    .ObserveProperty(c => c.ExerciseConfig, true)
                                    .Select(c => c == null || c.BarHeightVisible)
                                    .ToReadOnlyReactivePropertySlim();

            // --------------------------------------------------------------------
            this.AvailablePaddlePositions =
                this.groinBarTrainingContext.ObserveProperty(t => t.PaddlePositions, true)
                    .ToReadOnlyReactivePropertySlim();
            this.AvailablePaddlePositions.PropertyChanged += this.NotifyFilteredPaddlePositions;

            this.SelectedPaddlePosition.Value = this.groinBarTrainingContext.PaddlePosition;
            this.SelectedPaddlePosition.PropertyChanged += this.SelectedPositionChanged_Handler;

            // Paddle filtering mirrors the bar filter, matching on Position.
            this.FilteredPaddlePositions =
                this.PaddlePositionSearchText.Select(s => {
                                                         if (!string.IsNullOrEmpty(s) &&
                                                             !string.IsNullOrWhiteSpace(s)) {
                                                             return
                                                                 new ObservableCollection<PaddlePosition>(this.AvailablePaddlePositions.Value.Where(t => t.Position
                                                                                                                                                  .ToLower()
                                                                                                                                                  .Contains(s.ToLower())));
                                                         }

                                                         return this.AvailablePaddlePositions.Value;
                                                     })
                                 .ToReadOnlyReactivePropertySlim();
            this.FilteredPaddlePositions.PropertyChanged += this.FilteredPaddlePositions_PropertyChanged;

            // False only when a non-null config turns PaddlePositionVisible off.
            this.IsPaddleVisible = this.groinBarTrainingContext
                                       .ObserveProperty(c => c.ExerciseConfig, true)
                                       .Select(c => c == null || c.PaddlePositionVisible)
                                       .ToReadOnlyReactivePropertySlim();

            // --------------------------------------------------------------------
            this.AvailableRotationPositions =
                this.groinBarTrainingContext.ObserveProperty(t => t.RotationPositions, true)
                    .ToReadOnlyReactivePropertySlim();
            this.AvailableRotationPositions.PropertyChanged += this.NotifyFilteredRotationPositions;

            this.SelectedRotationPosition.Value = this.groinBarTrainingContext.RotationPosition;
            this.SelectedRotationPosition.PropertyChanged += this.SelectedPositionChanged_Handler;

            this.FilteredRotationPositions =
                this.RotationPositionSearchText.Select(s => {
                                                           // Of the four filters, only this one also checks
                                                           // that the available list is non-null before
                                                           // filtering; a null list with non-blank text yields
                                                           // a null filtered value.
                                                           if (!string.IsNullOrEmpty(s) &&
                                                               !string.IsNullOrWhiteSpace(s) &&
                                                               this.AvailableRotationPositions.Value != null) {
                                                               return new ObservableCollection<RotationPosition>(this.AvailableRotationPositions.Value.Where(t => t.Position
                                                                                                                                                       .ToLower()
                                                                                                                                                       .Contains(s.ToLower())));
                                                           }

                                                           return this.AvailableRotationPositions.Value;
                                                       })
                                   .ToReadOnlyReactivePropertySlim();

            // Rotation shows only when both the config flag (true for a null config) and the
            // context's own IsRotationVisible are true. CombineLatest needs one value from each
            // source, which the push-at-first flags supply at once, and then re-evaluates when
            // either changes; for example, a config that allows rotation with the context
            // reporting false gives false.
            this.IsRotationVisible = this.groinBarTrainingContext
                                         .ObserveProperty(c => c.ExerciseConfig, true)
                                         .Select(c => c == null || c.BarRotationVisible)
                                         .CombineLatest(this.groinBarTrainingContext.ObserveProperty(c => c.IsRotationVisible,
                                                                                                     true),
                                                        (a, b) => a && b)
                                         .ToReadOnlyReactivePropertySlim();

            this.IsPositionSelectionEnabled = this.groinBarTrainingContext
                                                  .ObserveProperty(t => t.IsSelectionEnabled, true)
                                                  .ToReadOnlyReactivePropertySlim();

            // A local mirror of the config gives the command wiring below a property path,
            // ExerciseConfig.Value, whose changes are raised through PropertyChanged on this view
            // model's own reactive property.
            this.ExerciseConfig = this.groinBarTrainingContext
                                      .ObserveProperty(c => c.ExerciseConfig, true)
                                      .ToReadOnlyReactivePropertySlim();

            // --------------------------------------------------------------------
            this.IsDefaultButtonVisible = this.groinBarTrainingContext
                                              .ObserveProperty(c => c.ExerciseConfig, isPushCurrentValueAtFirst: true)
                                              .Select(c => c != null)
                                              .ToReadOnlyReactivePropertySlim();

            // Prism re-queries CanDefaultPosition whenever the config or any of the four
            // selections changes, so the reset button disables as soon as the selection matches
            // the defaults and enables again when any one drifts away.
            this.DefaultPositionCommand = new DelegateCommand(this.DefaultPosition, this.CanDefaultPosition)
                                          .ObservesProperty(() => this.ExerciseConfig.Value)
                                          .ObservesProperty(() => this.SelectedBarPosition.Value)
                                          .ObservesProperty(() => this.SelectedRotationPosition.Value)
                                          .ObservesProperty(() => this.SelectedPaddlePosition.Value)
                                          .ObservesProperty(() => this.SelectedFootPosition.Value);

            // Each single-position reset observes only the config and its own selection, since its
            // CanExecute reads nothing else.
            this.DefaultBarPositionCommand = new DelegateCommand(this.DefaultBarPosition, this.CanDefaultBarPosition)
                                             .ObservesProperty(() => this.ExerciseConfig.Value)
                                             .ObservesProperty(() => this.SelectedBarPosition.Value);

            this.DefaultBarRotationCommand = new DelegateCommand(this.DefaultBarRotation, this.CanDefaultBarRotation)
                                             .ObservesProperty(() => this.ExerciseConfig.Value)
                                             .ObservesProperty(() => this.SelectedRotationPosition.Value);

            this.DefaultPaddlePositionCommand = new DelegateCommand(this.DefaultPaddlePosition,
                                                    this.CanDefaultPaddlePosition)
                                                .ObservesProperty(() => this.ExerciseConfig.Value)
                                                .ObservesProperty(() => this.SelectedPaddlePosition.Value);

            this.DefaultFootPositionCommand = new DelegateCommand(this.DefaultFootPosition, this.CanDefaultFootPosition)
                                              .ObservesProperty(() => this.ExerciseConfig.Value)
                                              .ObservesProperty(() => this.SelectedFootPosition.Value);
            // --------------------------------------------------------------------
            this.groinBarTrainingContext.PropertyChanged += this.GroinBarTrainingContext_PropertyChanged;

            // All four expander flags share one handler, which closes the other three whenever one
            // opens.
            this.IsFootPositionExpanded.PropertyChanged += this.IsPositionExpanded_PropertyChanged;
            this.IsBarPositionExpanded.PropertyChanged += this.IsPositionExpanded_PropertyChanged;
            this.IsPaddlePositionExpanded.PropertyChanged += this.IsPositionExpanded_PropertyChanged;
            this.IsRotationPositionExpanded.PropertyChanged += this.IsPositionExpanded_PropertyChanged;
        }

        /// <summary>
        /// Runs at garbage collection and detaches the handlers attached by the constructors; the
        /// null checks cover an object built by the parameterless constructor alone, where the
        /// Available and Filtered properties and the context were never set.
        /// </summary>
        ~AthletePositionControlViewModel() {
            this.IsFootPositionExpanded.PropertyChanged -= this.IsPositionExpanded_PropertyChanged;
            this.IsBarPositionExpanded.PropertyChanged -= this.IsPositionExpanded_PropertyChanged;
            this.IsPaddlePositionExpanded.PropertyChanged -= this.IsPositionExpanded_PropertyChanged;
            this.IsRotationPositionExpanded.PropertyChanged -= this.IsPositionExpanded_PropertyChanged;

            if (this.SelectedBarPosition != null) {
                this.SelectedBarPosition.PropertyChanged -= this.SelectedPositionChanged_Handler;
            }

            if (this.SelectedFootPosition != null) {
                this.SelectedFootPosition.PropertyChanged -= this.SelectedPositionChanged_Handler;
            }

            if (this.SelectedPaddlePosition != null) {
                this.SelectedPaddlePosition.PropertyChanged -= this.SelectedPositionChanged_Handler;
            }

            if (this.SelectedRotationPosition != null) {
                this.SelectedRotationPosition.PropertyChanged -= this.SelectedPositionChanged_Handler;
            }

            if (this.AvailableBarPositions != null) {
                this.AvailableBarPositions.PropertyChanged -= this.NotifyFilteredBarPositions;
            }

            if (this.AvailableFootPositions != null) {
                this.AvailableFootPositions.PropertyChanged -= this.NotifyFilteredFootPositions;
            }

            if (this.AvailablePaddlePositions != null) {
                this.AvailablePaddlePositions.PropertyChanged -= this.NotifyFilteredPaddlePositions;
            }

            if (this.AvailableRotationPositions != null) {
                this.AvailableRotationPositions.PropertyChanged -= this.NotifyFilteredRotationPositions;
            }

            if (this.FilteredBarPositions != null) {
                this.FilteredBarPositions.PropertyChanged -= this.FilteredBarPositions_PropertyChanged;
            }

            if (this.FilteredFootPositions != null) {
                this.FilteredFootPositions.PropertyChanged -= this.FilteredFootPositions_PropertyChanged;
            }

            if (this.FilteredPaddlePositions != null) {
                this.FilteredPaddlePositions.PropertyChanged -= this.FilteredPaddlePositions_PropertyChanged;
            }

            if (this.FilteredRotationPositions != null) {
                this.FilteredRotationPositions.PropertyChanged -= this.FilteredRotationPositions_PropertyChanged;
            }

            // The context is null when only the parameterless constructor ran.
            if (this.groinBarTrainingContext != null) {
                this.groinBarTrainingContext.PropertyChanged -= this.GroinBarTrainingContext_PropertyChanged;
            }
        }
        #endregion
        // --------------------------------------------------------------------
        #region | Public Properties |

        //---
        public ReactivePropertySlim<bool> IsFootPositionExpanded { get; }
        /// <summary>
        /// Together with the foot flag above, these are the expander states;
        /// IsPositionExpanded_PropertyChanged leaves at most one of them true after any of them
        /// opens.
        /// </summary>
        public ReactivePropertySlim<bool> IsBarPositionExpanded { get; }
        public ReactivePropertySlim<bool> IsPaddlePositionExpanded { get; }
        public ReactivePropertySlim<bool> IsRotationPositionExpanded { get; }

        //---
        public ReadOnlyReactivePropertySlim<ObservableCollection<BarPosition>> AvailableBarPositions { get; }
        /// <summary>
        /// The list the bar section shows: the available collection itself when the search text is
        /// blank, otherwise a filtered copy.
        /// </summary>
        public ReadOnlyReactivePropertySlim<ObservableCollection<BarPosition>> FilteredBarPositions { get; }
        /// <summary>
        /// Linked both ways to the context's BarPosition: set from the context's change
        /// notifications and written back by SelectedPositionChanged_Handler.
        /// </summary>
        public ReactivePropertySlim<BarPosition> SelectedBarPosition { get; }
        public ReactivePropertySlim<string> BarPositionSearchText { get; }
        /// <summary>
        /// False only when a non-null config turns BarHeightVisible off.
        /// </summary>
        public ReadOnlyReactivePropertySlim<bool> IsBarVisible { get; }

        //---
        public ReadOnlyReactivePropertySlim<ObservableCollection<FootPositionWithImage>> AvailableFootPositions { get; }
        public ReadOnlyReactivePropertySlim<ObservableCollection<FootPositionWithImage>> FilteredFootPositions { get; }
        /// <summary>
        /// Linked both ways to the context's FootPosition, like the bar selection.
        /// </summary>
        public ReactivePropertySlim<FootPositionWithImage> SelectedFootPosition { get; }
        public ReactivePropertySlim<string> FootPositionSearchText { get; }
        public ReadOnlyReactivePropertySlim<bool> IsFootVisible { get; }

        //---
        public ReadOnlyReactivePropertySlim<ObservableCollection<PaddlePosition>> AvailablePaddlePositions { get; }
        public ReadOnlyReactivePropertySlim<ObservableCollection<PaddlePosition>> FilteredPaddlePositions { get; }
        public ReactivePropertySlim<PaddlePosition> SelectedPaddlePosition { get; }
        public ReactivePropertySlim<string> PaddlePositionSearchText { get; }
        public ReadOnlyReactivePropertySlim<bool> IsPaddleVisible { get; }

        //---
        public ReadOnlyReactivePropertySlim<ObservableCollection<RotationPosition>> AvailableRotationPositions { get; }
        public ReadOnlyReactivePropertySlim<ObservableCollection<RotationPosition>> FilteredRotationPositions { get; }
        public ReactivePropertySlim<RotationPosition> SelectedRotationPosition { get; }
        public ReactivePropertySlim<string> RotationPositionSearchText { get; }
        /// <summary>
        /// True only when the config allows rotation (or is null) and the context's
        /// IsRotationVisible is true.
        /// </summary>
        public ReadOnlyReactivePropertySlim<bool> IsRotationVisible { get; }

        //---
        public ReadOnlyReactivePropertySlim<bool> IsPositionSelectionEnabled { get; }
        /// <summary>
        /// True exactly when the context has an ExerciseConfig, since every default ID comes from
        /// it.
        /// </summary>
        public ReadOnlyReactivePropertySlim<bool> IsDefaultButtonVisible { get; }
        public ReadOnlyReactivePropertySlim<ExerciseConfig> ExerciseConfig { get; }

        //---
        public ICommand AddCommand { get; }
        /// <summary>
        /// Enabled while a config exists and IsDefaultPosition says the four current selections are
        /// not its defaults.
        /// </summary>
        public ICommand DefaultPositionCommand { get; }
        public ICommand DefaultBarPositionCommand { get; }
        public ICommand DefaultBarRotationCommand { get; }
        public ICommand DefaultPaddlePositionCommand { get; }
        public ICommand DefaultFootPositionCommand { get; }
        #endregion
        // --------------------------------------------------------------------
        #region | Event Handlers |

        /// <summary> OnFilteredBarPositions PropertyChanged </summary>
        private void FilteredBarPositions_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Runs when the filtered bar list is recomputed, so the selection refers to an item
            // contained in the new list. It finds the item whose BarPositionID equals the
            // context's; for example, the context holds ID 3 and the search keeps ID 3, so
            // SelectedBarPosition becomes that list's item. When the context holds no bar, or the
            // ID is missing from the filtered list, the selection is left as it is.
            if (this.groinBarTrainingContext.BarPosition != null) {
                var b = this.FilteredBarPositions.Value?.FirstOrDefault(p => p.BarPositionID ==
                                                                             this.groinBarTrainingContext.BarPosition
                                                                                 .BarPositionID);

                if (b != null) {
                    // If this assignment changes the value, SelectedPositionChanged_Handler runs,
                    // writing the item to the context and publishing position events.
                    this.SelectedBarPosition.Value = b;
                }
            }
        }

        /// <summary> OnFilteredFootPositions PropertyChanged </summary>
        private void FilteredFootPositions_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Same re-pointing for feet, matched on FootPositionId.
            if (this.groinBarTrainingContext.FootPosition != null) {
                var b = this.FilteredFootPositions.Value?.FirstOrDefault(f => f.FootPositionId ==
                                                                              this.groinBarTrainingContext.FootPosition
                                                                                  .FootPositionId);

                if (b != null) {
                    this.SelectedFootPosition.Value = b;
                }
            }
        }

        /// <summary> OnFilteredPaddlePositions PropertyChanged </summary>
        private void FilteredPaddlePositions_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Same re-pointing for paddles, matched on PaddlePositionId.
            if (this.groinBarTrainingContext.PaddlePosition != null) {
                var b = this.FilteredPaddlePositions.Value?.FirstOrDefault(p => p.PaddlePositionId ==
                                                                                this.groinBarTrainingContext
                                                                                    .PaddlePosition
                                                                                    .PaddlePositionId);

                if (b != null) {
                    this.SelectedPaddlePosition.Value = b;
                }
            }
        }

        /// <summary> OnFilteredRotationPositions PropertyChanged </summary>
        private void FilteredRotationPositions_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Same re-pointing for rotation, matched on RotationPositionId.
            if (this.groinBarTrainingContext.RotationPosition != null) {
                var b = this.FilteredRotationPositions.Value?.FirstOrDefault(p => p.RotationPositionId ==
                                                                                  this.groinBarTrainingContext
                                                                                      .RotationPosition
                                                                                      .RotationPositionId);

                if (b != null) {
                    this.SelectedRotationPosition.Value = b;
                }
            }
        }

        /// <summary>
        /// Copies a position the context changed into the matching selected property, chosen by the
        /// raised property name. Other names, such as the lists or ExerciseConfig, fall through,
        /// since the observed properties handle them. Each assignment that changes a value runs
        /// SelectedPositionChanged_Handler, which assigns that same object back to the context.
        /// </summary>
        private void GroinBarTrainingContext_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            switch (e.PropertyName) {
                case "BarPosition":
                    this.SelectedBarPosition.Value = this.groinBarTrainingContext.BarPosition;
                    break;

                case "FootPosition":
                    this.SelectedFootPosition.Value = this.groinBarTrainingContext.FootPosition;
                    break;

                case "PaddlePosition":
                    this.SelectedPaddlePosition.Value = this.groinBarTrainingContext.PaddlePosition;
                    break;

                case "RotationPosition":
                    this.SelectedRotationPosition.Value = this.groinBarTrainingContext.RotationPosition;
                    break;
            }
        }

        /// <summary> SelectedPositionChanged_Handler: publish TestPosition event, when one is selected.</summary>
        private void SelectedPositionChanged_Handler(object o, PropertyChangedEventArgs e) {
            // The sender is the ReactivePropertySlim whose Value changed, and its generic type
            // decides which context position is updated. A non-null value is stored in the
            // context. A null value clears the context position only when the context holds none
            // or the held one is no longer found by ID in the context's full list. Otherwise the
            // handler returns early and publishes nothing, so a null selection does not wipe a
            // position that is still valid.
            if (o == null) {
                return;
            }

            if (o is ReactivePropertySlim<BarPosition> bP) {
                if (bP.Value != null) {
                    this.groinBarTrainingContext.BarPosition = bP.Value;
                } else {
                    // Example: the context holds BarPositionID 4 and its BarPositions still
                    // contain ID 4, so the null is ignored; if ID 4 is no longer in that list, the
                    // bar position is cleared with a warning.
                    if (this.groinBarTrainingContext.BarPosition != null &&
                        this.groinBarTrainingContext.BarPositions.Any(b => b.BarPositionID ==
                                                                           this.groinBarTrainingContext.BarPosition
                                                                               .BarPositionID)) {
                        return;
                    }

                    Log.Warning("Deselecting BarPosition");
                    this.groinBarTrainingContext.BarPosition = null;
                }
            } else if (o is ReactivePropertySlim<FootPositionWithImage> fPwI) {
                if (fPwI.Value != null) {
                    this.groinBarTrainingContext.FootPosition = fPwI.Value;
                } else {
                    if (this.groinBarTrainingContext.FootPosition != null &&
                        this.groinBarTrainingContext.FootPositions.Any(f => f.FootPositionId ==
                                                                            this.groinBarTrainingContext.FootPosition
                                                                                .FootPositionId)) {
                        return;
                    }

                    Log.Warning("Deselecting FootPosition");
                    this.groinBarTrainingContext.FootPosition = null;
                }
            } else if (o is ReactivePropertySlim<PaddlePosition> pP) {
                if (pP.Value != null) {
                    this.groinBarTrainingContext.PaddlePosition = pP.Value;
                } else {
                    if (this.groinBarTrainingContext.PaddlePosition != null &&
                        this.groinBarTrainingContext.PaddlePositions.Any(p => p.PaddlePositionId ==
                                                                              this.groinBarTrainingContext
                                                                                  .PaddlePosition.PaddlePositionId)) {
                        return;
                    }

                    Log.Warning("Deselecting PaddlePosition");
                    this.groinBarTrainingContext.PaddlePosition = null;
                }
            } else if (o is ReactivePropertySlim<RotationPosition> rP) {
                if (rP.Value != null) {
                    this.groinBarTrainingContext.RotationPosition = rP.Value;
                } else {
                    // Only the rotation branch also checks that the context's list is non-null
                    // before searching it; a null list falls through to clearing the position.
                    if (this.groinBarTrainingContext.RotationPosition != null &&
                        this.groinBarTrainingContext.RotationPositions != null &&
                        this.groinBarTrainingContext.RotationPositions.Any(p => p.RotationPositionId ==
                                                                                this.groinBarTrainingContext
                                                                                    .RotationPosition
                                                                                    .RotationPositionId)) {
                        return;
                    }

                    Log.Warning("Deselecting RotationPosition");
                    this.groinBarTrainingContext.RotationPosition = null;
                }
            } else {
                // A sender of any other type ends the handler before the position string is built
                // or any event is published.
                return;
            }

            // Reached only after a context position was set or cleared on one of the four branches
            // above.
            var result = this.groinBarTrainingContext.GenerateDevicePositionString();

            // On every path that reaches here, this is published before either position event.
            this.eventAggregator?.GetEvent<TestButtonsCanExecuteChangedEvent>().Publish();

            // IsPositionAllowedToUpdate picks which event carries the string:
            // AthleteTestPositionSelectedEvent when true, AthleteTestPositionChangedEvent
            // otherwise, so each change that gets this far publishes one of the two.
            if (this.groinBarTrainingContext.IsPositionAllowedToUpdate) {
                this.eventAggregator.GetEvent<AthleteTestPositionSelectedEvent>().Publish(result);
            } else {
                this.eventAggregator.GetEvent<AthleteTestPositionChangedEvent>().Publish(result);
            }
        }

        /// <summary>
        /// Returns unless the sender is a ReactivePropertySlim&lt;bool&gt;, the changed property is
        /// Value and the new value is true. Then every other flag is set false. Those assignments
        /// re-enter this handler but stop at the first check because their value is false. Example:
        /// bar opens while foot is open, so foot, paddle and rotation are set false and bar stays
        /// true.
        /// </summary>
        private void IsPositionExpanded_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (!(sender is ReactivePropertySlim<bool> positionExpanded) || e.PropertyName != "Value" ||
                positionExpanded != null && positionExpanded.Value == false) return;

            foreach (var reactivePropertySlim in new[] {
                                                           this.IsFootPositionExpanded, this.IsBarPositionExpanded,
                                                           this.IsPaddlePositionExpanded,
                                                           this.IsRotationPositionExpanded
                                                       })
                if (reactivePropertySlim != positionExpanded)
                    reactivePropertySlim.Value = false;
        }
        #endregion
        // --------------------------------------------------------------------
        #region | Methods |

        /// <summary> AddNewPlayerPosition </summary>
        private void AddNewPlayerPosition() =>
            this.regionManager?.RequestNavigate("LeftSideBarRegion", "PlayerPositionAddControl");

        /// <summary>
        /// Forcing a notification re-emits the unchanged search text, which re-runs the filter
        /// against the newly published available list; without it the filtered list would keep the
        /// old collection until the search text changed.
        /// </summary>
        private void NotifyFilteredBarPositions(object o, PropertyChangedEventArgs e) =>
            this.BarPositionSearchText.ForceNotify();

        private void NotifyFilteredFootPositions(object o, PropertyChangedEventArgs e) =>
            this.FootPositionSearchText.ForceNotify();

        private void NotifyFilteredPaddlePositions(object o, PropertyChangedEventArgs e) =>
            this.PaddlePositionSearchText.ForceNotify();

        private void NotifyFilteredRotationPositions(object o, PropertyChangedEventArgs e) =>
            this.RotationPositionSearchText.ForceNotify();

        /// <summary> DefaultPosition </summary>
        private void DefaultPosition() {
            // Resets all four selections in the order bar, paddle, foot, rotation, and does
            // nothing without a config. Each default ID is looked up in its available list. When
            // the list is null or has no match, the type's not-applicable entry is used, or
            // DefaultRotationPosition for rotation. Example: BarHeightDefaultId is 2 and the bar
            // list has an item with BarPositionID 2, so that item is selected; otherwise
            // BarPosition.NABarPosition is. Each assignment that changes a value goes through
            // SelectedPositionChanged_Handler, so this can publish up to four position events.
            var defaultExerciseConfig = this.ExerciseConfig.Value;

            if (defaultExerciseConfig == null) {
                return;
            }

            //Bar
            this.SelectedBarPosition.Value = this.AvailableBarPositions.Value?
                                                 .Where(p => p.BarPositionID == defaultExerciseConfig.BarHeightDefaultId)
                                                 .FirstOrDefault() ??
                                             BarPosition.NABarPosition;

            // Paddle
            this.SelectedPaddlePosition.Value = this.AvailablePaddlePositions.Value?
                                                   .Where(p => p.PaddlePositionId ==
                                                               defaultExerciseConfig.PaddlePositionDefaultId)
                                                   .FirstOrDefault() ??
                                                PaddlePosition.NAPaddlePosition;

            // Foot
            this.SelectedFootPosition.Value = this.AvailableFootPositions.Value?
                                                  .Where(p => p.FootPositionId ==
                                                              defaultExerciseConfig.FootPositionDefaultId)
                                                  .FirstOrDefault() ??
                                              FootPositionWithImage.NAFootPosition;

            // Rotation
            this.SelectedRotationPosition.Value = this.AvailableRotationPositions.Value?
                                                      .Where(p => p.RotationPositionId ==
                                                                  defaultExerciseConfig.BarRotationDefaultId)
                                                      .FirstOrDefault() ??
                                                  RotationPosition.DefaultRotationPosition;
        }

        /// <summary>
        /// Enabled only with a config, and only while IsDefaultPosition reports the current four
        /// selections as not the default, so reset cannot run on an already-default setup.
        /// </summary>
        private bool CanDefaultPosition() =>
            this.ExerciseConfig.Value != null &&
            (!this.ExerciseConfig.Value.IsDefaultPosition(this.SelectedBarPosition.Value,
                                                          this.SelectedRotationPosition.Value,
                                                          this.SelectedPaddlePosition.Value,
                                                          this.SelectedFootPosition.Value));

        /// <summary>
        /// Single-position reset using the same lookup and fallback as the bar step of
        /// DefaultPosition, and a no-op without a config.
        /// </summary>
        private void DefaultBarPosition() {
            var defaultExerciseConfig = this.ExerciseConfig.Value;

            if (defaultExerciseConfig != null) {
                this.SelectedBarPosition.Value = this.AvailableBarPositions.Value?
                                                     .Where(p => p.BarPositionID ==
                                                                 defaultExerciseConfig.BarHeightDefaultId)
                                                     .FirstOrDefault() ??
                                                 BarPosition.NABarPosition;
            }
        }

        /// <summary>
        /// Enabled when a config exists and either no bar is selected or the selected ID differs
        /// from BarHeightDefaultId; example: default 2 with selection 5 enables it, selection 2
        /// disables it.
        /// </summary>
        private bool CanDefaultBarPosition() =>
            this.ExerciseConfig.Value != null && ((this.SelectedBarPosition.Value == null) ||
                                                  (this.ExerciseConfig.Value.BarHeightDefaultId !=
                                                   this.SelectedBarPosition.Value.BarPositionID));

        /// <summary>
        /// When the default ID is missing, rotation falls back to
        /// RotationPosition.DefaultRotationPosition rather than a not-applicable entry.
        /// </summary>
        private void DefaultBarRotation() {
            var defaultExerciseConfig = this.ExerciseConfig.Value;

            if (defaultExerciseConfig != null) {
                this.SelectedRotationPosition.Value = this.AvailableRotationPositions.Value?
                                                          .Where(p => p.RotationPositionId ==
                                                                      defaultExerciseConfig.BarRotationDefaultId)
                                                          .FirstOrDefault() ??
                                                      RotationPosition.DefaultRotationPosition;
            }
        }

        /// <summary>
        /// Compares BarRotationDefaultId with the selected RotationPositionId; a null selection
        /// keeps the reset enabled as long as a config exists.
        /// </summary>
        private bool CanDefaultBarRotation() =>
            this.ExerciseConfig.Value != null && ((this.SelectedRotationPosition.Value == null) ||
                                                  (this.ExerciseConfig.Value.BarRotationDefaultId !=
                                                   this.SelectedRotationPosition.Value.RotationPositionId));

        /// <summary>
        /// Paddle reset, falling back to PaddlePosition.NAPaddlePosition when the default ID is not
        /// in the list or the list is null.
        /// </summary>
        private void DefaultPaddlePosition() {
            var defaultExerciseConfig = this.ExerciseConfig.Value;

            if (defaultExerciseConfig != null) {
                this.SelectedPaddlePosition.Value = this.AvailablePaddlePositions.Value?
                                                        .Where(p => p.PaddlePositionId ==
                                                                    defaultExerciseConfig.PaddlePositionDefaultId)
                                                        .FirstOrDefault() ??
                                                    PaddlePosition.NAPaddlePosition;
            }
        }

        /// <summary>
        /// Compares PaddlePositionDefaultId with the selected PaddlePositionId; a null selection
        /// keeps the reset enabled as long as a config exists.
        /// </summary>
        private bool CanDefaultPaddlePosition() =>
            this.ExerciseConfig.Value != null && ((this.SelectedPaddlePosition.Value == null) ||
                                                  (this.ExerciseConfig.Value.PaddlePositionDefaultId !=
                                                   this.SelectedPaddlePosition.Value.PaddlePositionId));


        /// <summary>
        /// Foot reset, falling back to FootPositionWithImage.NAFootPosition when no foot item
        /// carries FootPositionDefaultId.
        /// </summary>
        private void DefaultFootPosition() {
            var defaultExerciseConfig = this.ExerciseConfig.Value;

            if (defaultExerciseConfig != null) {
                this.SelectedFootPosition.Value = this.AvailableFootPositions.Value?
                                                      .Where(p => p.FootPositionId ==
                                                                  defaultExerciseConfig.FootPositionDefaultId)
                                                      .FirstOrDefault() ??
                                                  FootPositionWithImage.NAFootPosition;
            }
        }

        /// <summary>
        /// Compares FootPositionDefaultId with the selected FootPositionId; a null selection keeps
        /// the reset enabled as long as a config exists.
        /// </summary>
        private bool CanDefaultFootPosition() =>
            this.ExerciseConfig.Value != null && ((this.SelectedFootPosition.Value == null) ||
                                                  (this.ExerciseConfig.Value.FootPositionDefaultId !=
                                                   this.SelectedFootPosition.Value.FootPositionId));
        #endregion
        // --------------------------------------------------------------------
        #region | Private Fields |

        private readonly IEventAggregator eventAggregator;
        /// <summary>
        /// The shared test state: it supplies the position lists and the config, and it stores the
        /// selections; null only when the parameterless constructor alone ran.
        /// </summary>
        private readonly GroinBarTestContext groinBarTrainingContext;
        /// <summary>
        /// Used only by AddNewPlayerPosition, whose call is skipped when this is null.
        /// </summary>
        private readonly IRegionManager regionManager;
        #endregion
    }
}
