/*
 * Keeps a chained selection of ticket category, then test type, then tickets. TicketCategories
 * lists the categories. Choosing a category fills TestTypesList with that category's linked test
 * types, sorted by their settings order number. Choosing a test type fills TicketList with its
 * tickets. Property-change callbacks drive the chain: setting SelectedTicketCategory reloads the
 * test types and reselects a type, and setting SelectedTestType raises SelectedCategoryChanged and
 * refills the tickets. IsAutoSelectFirstItem decides whether each level falls on its first item or
 * on null. Reset, CopyFrom and UpdateTicketCategories replace the category list and rerun the
 * chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Catel;
using Catel.Collections;
using Catel.Data;
using Catel.IoC;
using Catel.MVVM;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.DB;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.Settings;

namespace Dorleria.NetExam.ViewModels
{
    /// <summary>
    /// TestTypeSelector view model.
    /// </summary>
    public class TestTypeSelectorViewModel : ViewModelBase
    {
        /// <summary>
        /// Defaults to an empty collection, but Reset sets it to null, so later code must handle a
        /// null list.
        /// </summary>
        public static readonly PropertyData TicketCategoriesProperty
        = RegisterProperty(nameof(TicketCategories),
            typeof(FastObservableCollection<TicketCategory>),
            () => new FastObservableCollection<TicketCategory>(),
            isNotifying: true, includeInSerialization: true, includeInBackup: true);
        public FastObservableCollection<TicketCategory> TicketCategories
        {
            get { return GetValue<FastObservableCollection<TicketCategory>>(TicketCategoriesProperty); }
            set { SetValue(TicketCategoriesProperty, value); }
        }


        /// <summary>
        /// Its default comes from the first ticket category in the database. The change callback
        /// reloads the test types for the new category.
        /// </summary>
        public static readonly PropertyData SelectedTicketCategoryProperty
        = RegisterProperty(nameof(SelectedTicketCategory), typeof(TicketCategory),
            () => Database.Entity.TicketCategories.FirstOrDefault(), SelectedTicketCategoryChanged,
            isNotifying: true, includeInSerialization: true, includeInBackup: true);
        public TicketCategory SelectedTicketCategory
        {
            get { return GetValue<TicketCategory>(SelectedTicketCategoryProperty); }
            set { SetValue(SelectedTicketCategoryProperty, value); }
        }
        /// <summary>
        /// The cast ignores any sender that is not this view model.
        /// </summary>
        static void SelectedTicketCategoryChanged(object sender, AdvancedPropertyChangedEventArgs e)
        {
            TestTypeSelectorViewModel viewModel = sender as TestTypeSelectorViewModel;
            viewModel?.LoadTestTypesByCategoryAndSelectFirst();
        }

        private IExamSettingsManager _examSettingsManager;
        public TestTypeSelectorViewModel()
        {
            // In design mode the settings manager is not resolved and nothing is loaded.
            if (CatelEnvironment.GetIsInDesignMode(true)) { return; }

            _examSettingsManager = ServiceLocator.Default.ResolveType<IExamSettingsManager>();
            // Must run after _examSettingsManager is set, because loading the test types looks up
            // their settings through it.
            Reset();
        }

        public override string Title
        {
            get { return "TestTypeSelector view model."; }
        }

        /// <summary>
        /// Pairs each category link's TestType with the settings for its TestTypeId, then sorts by
        /// OrderNumber. For example, types with order numbers 3, 1, 2 come out in the order 1, 2,
        /// 3. A null category empties the list instead. In both cases the test type is reselected
        /// afterwards.
        /// </summary>
        private void LoadTestTypesByCategoryAndSelectFirst()
        {
            if (SelectedTicketCategory == null)
            {
                TestTypesList.Clear();
            }
            else
            {
                List<TestType> newTestTypes
                    = SelectedTicketCategory.TestTypesToTicketCategoriesLinks
                                            .Select(t => new
                                            {
                                                TestType = t.TestType,
                                                TestSettings = _examSettingsManager.GetSettingsByTestTypeId(t.TestTypeId)
                                            })
                                            .OrderBy(item => item.TestSettings.OrderNumber)
                                            .Select(item => item.TestType)
                                            .ToList();

                TestTypesList.ReplaceRange(newTestTypes);
            }
            UpdateSelectedType();
        }

        public static readonly PropertyData TestTypesListProperty
            = RegisterProperty(nameof(TestTypesList),
            typeof(FastObservableCollection<TestType>),
            () => new FastObservableCollection<TestType>(),
            isNotifying: true, includeInSerialization: true, includeInBackup: true);

        public FastObservableCollection<TestType> TestTypesList
        {
            get { return GetValue<FastObservableCollection<TestType>>(TestTypesListProperty); }
            set { SetValue(TestTypesListProperty, value); }
        }

        public static readonly PropertyData TicketListProperty
            = RegisterProperty(nameof(TicketList),
            typeof(FastObservableCollection<Ticket>),
            () => new FastObservableCollection<Ticket>(),
            isNotifying: true, includeInSerialization: true, includeInBackup: true);

        public FastObservableCollection<Ticket> TicketList
        {
            get { return GetValue<FastObservableCollection<Ticket>>(TicketListProperty); }
            set { SetValue(TicketListProperty, value); }
        }


        /// <summary>
        /// Has no default value. The change callback refills the tickets and raises
        /// SelectedCategoryChanged.
        /// </summary>
        public static readonly PropertyData SelectedTestTypeProperty
            = RegisterProperty(nameof(SelectedTestType), typeof(TestType),
                               null, SelectedTestTypeChanged,
            isNotifying: true, includeInSerialization: true, includeInBackup: true);
        public TestType SelectedTestType
        {
            get { return GetValue<TestType>(SelectedTestTypeProperty); }
            set { SetValue(SelectedTestTypeProperty, value); }
        }
        static void SelectedTestTypeChanged(object sender, AdvancedPropertyChangedEventArgs e)
        {
            TestTypeSelectorViewModel viewModel = sender as TestTypeSelectorViewModel;
            viewModel?.OnSelectedTypeChanged();
        }

        /// <summary>
        /// Defaults to true. Both the setter and the change callback reapply the category and test
        /// type selection.
        /// </summary>
        public static readonly PropertyData IsAutoSelectFirstItemProperty = RegisterProperty(
            nameof(IsAutoSelectFirstItem), typeof(bool), () => true, IsAutoSelectChangedHandler,
            isNotifying: true, includeInSerialization: true, includeInBackup: true);
        public bool IsAutoSelectFirstItem
        {
            get => GetValue<bool>(IsAutoSelectFirstItemProperty);
            set
            {
                SetValue(IsAutoSelectFirstItemProperty, value);
                UpdateSelectedCategory();
                UpdateSelectedType();
            }
        }
        private static void IsAutoSelectChangedHandler(object sender, AdvancedPropertyChangedEventArgs e)
        {
            if (!(sender is TestTypeSelectorViewModel model)) { return; }

            model.UpdateSelectedCategory();
            model.UpdateSelectedType();
        }

        public event EventHandler SelectedCategoryChanged;
        /// <summary>
        /// The event fires before TicketList is refilled, so handlers still see the previous ticket
        /// list.
        /// </summary>
        [Obsolete("Obsolete")]
        protected virtual void OnSelectedTypeChanged()
        {
            SelectedCategoryChanged?.Invoke(this, EventArgs.Empty);

            if (SelectedTestType != null)
            {
                // Keeps only tickets that are not archived, ordered by TicketNumber. A null test
                // type empties the list.
                TicketList.ReplaceRange(SelectedTestType.Tickets
                                                         .Where(t => !t.IsArchive)
                                                         .OrderBy(t => t.TicketNumber)
                                                         .ToList());
            }
            else
            {
                TicketList.Clear();
            }
        }

        /// <summary>
        /// With the categories nulled, the category selection becomes null. The explicit load then
        /// still runs even if that assignment did not change the value and so raised no callback.
        /// </summary>
        public void Reset()
        {
            TicketCategories = null;
            UpdateSelectedCategory();

            LoadTestTypesByCategoryAndSelectFirst();
        }
        /// <summary>
        /// The two assignments run last, so they override whatever auto-selection
        /// UpdateTicketCategories applied. The copy holds the other model's own category and test
        /// type instances.
        /// </summary>
        public void CopyFrom(TestTypeSelectorViewModel otherModel)
        {
            UpdateTicketCategories(otherModel.TicketCategories, otherModel.TestTypesList);
            SelectedTicketCategory = otherModel.SelectedTicketCategory;
            SelectedTestType = otherModel.SelectedTestType;
        }
        public void UpdateTicketCategories(IEnumerable<TicketCategory> ticketCategories,
                                           ICollection<TestType> testTypesList = null)
        {
            // A null source counts as an empty set. The comparison ignores order and duplicates:
            // new {A, B} against old {B, A} returns early and also ignores testTypesList.
            var newCategoriesIds = new HashSet<Guid>(ticketCategories?.Select(item => item.Id) ?? new Guid[]{ });
            var oldCategoriesIds = new HashSet<Guid>(TicketCategories?.Select(item => item.Id) ?? new Guid[]{ });
            if (newCategoriesIds.SetEquals(oldCategoriesIds)) { return; }

            // Only categories whose Name matches some setting's CategoryName are kept. With null
            // input the current collection is left unchanged, but the selection below is still
            // reapplied.
            List<ExamSettings> examSettingsSnapshot = ExamSettingsManagerProtected.AvailableSettings;
            if (ticketCategories != null)
            {
                TicketCategories = new FastObservableCollection<TicketCategory>(
                    ticketCategories.Where(item =>
                                     examSettingsSnapshot.Any(setting => setting.CategoryName == item.Name)));
            }

            UpdateSelectedCategory();
            // A supplied test type list replaces the one the category callback may just have
            // loaded, and then the type is reselected from it.
            if (testTypesList != null)
            {
                TestTypesList.ReplaceRange(testTypesList);
                UpdateSelectedType();
            }
            else
            {
                LoadTestTypesByCategoryAndSelectFirst();
            }
        }

        /// <summary>
        /// The first category is chosen when auto-select is on or when exactly one category exists.
        /// With auto-select off, one category gets selected, but two give null.
        /// </summary>
        public void UpdateSelectedCategory()
        {
            if (TicketCategories == null)
            {
                SelectedTicketCategory = null;
            }
            else
            {
                SelectedTicketCategory = IsAutoSelectFirstItem || TicketCategories.Count == 1
                                             ? TicketCategories.FirstOrDefault()
                                             : null;
            }
        }
        /// <summary>
        /// Unlike the category rule, a single test type is not picked automatically. With
        /// auto-select off the result is always null.
        /// </summary>
        private void UpdateSelectedType()
        {
            SelectedTestType = IsAutoSelectFirstItem ? TestTypesList.FirstOrDefault() : null;
        }
    }
}
