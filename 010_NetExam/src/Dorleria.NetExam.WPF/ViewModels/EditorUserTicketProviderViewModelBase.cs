/*
 * Base view model for editing a user ticket against a TestEditorControlModel. The constructor
 * stores the model. UserTicket and SelectedTopic are then mapped by Catel to the model's
 * properties of the same names. Derived types override the virtual members: UpdateMappings to
 * re-run the explicit mappings, and GetQuestionsList, which returns nothing here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Catel.Data;
using Catel.MVVM;
using NetExam.DataAccess.DB;
using NetExam.DataAccess.DB.Data;
using RalveVex.SharedDTO;
using Dorleria.NetExam.Models;



namespace Dorleria.NetExam.ViewModels
{
    public class EditorUserTicketProviderViewModelBase : ViewModelBase
    {
        public EditorUserTicketProviderViewModelBase(TestEditorControlModel testEditorControlModel)
        {
            TestEditorControlModel = testEditorControlModel;
        }

        #region Properties
        public static readonly PropertyData UserTicketProperty =
            RegisterProperty(nameof(UserTicket), typeof(GimsUserTicket), null, true, true, true);

        /// <summary>
        /// The ViewModelToModel attribute names the model property, so reads and writes of
        /// UserTicket go through TestEditorControlModel.UserTicket.
        /// </summary>
        [ViewModelToModel("TestEditorControlModel")]
        public GimsUserTicket UserTicket
        {
            get { return GetValue<GimsUserTicket>(UserTicketProperty); }
            set { SetValue(UserTicketProperty, value); }
        }

        public static readonly PropertyData SelectedTopicProperty = RegisterProperty(nameof(SelectedTopic), typeof (LeafGroup), null, true, true, true);
        [ViewModelToModel("TestEditorControlModel")]
        public LeafGroup SelectedTopic
        {
            get { return GetValue<LeafGroup>(SelectedTopicProperty); }
            set { SetValue(SelectedTopicProperty, value); }
        }

        /// <summary>
        /// Though the field is named TestListControlModelProperty, it registers the
        /// TestEditorControlModel property.
        /// </summary>
        public static readonly PropertyData TestListControlModelProperty = RegisterProperty(nameof(TestEditorControlModel), typeof(TestEditorControlModel), null, true, true, true);
        [Model]
        public TestEditorControlModel TestEditorControlModel
        {
            get { return GetValue<TestEditorControlModel>(TestListControlModelProperty); }
            private set { SetValue(TestListControlModelProperty, value); }
        }
        #endregion
        #region behavior
        protected override void OnPropertyChanged(AdvancedPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
        }

        /// <summary>
        /// Calls Catel's refresh of explicit view-model-to-model mappings. It is virtual so derived
        /// types can add their own steps.
        /// </summary>
        public virtual void UpdateMappings()
        {
            UpdateExplicitViewModelToModelMappings();
        }

        /// <summary>
        /// The default ignores the ID list and yields an empty sequence, so a caller gets questions
        /// only from an override.
        /// </summary>
        public virtual IEnumerable<Question> GetQuestionsList(List<Guid> leafGroupQuestionList)
        {
            return Enumerable.Empty<Question>();
        }

        /// <summary>
        /// Raises PropertyChanged for the given name without changing any value. Bindings on that
        /// property then re-read it.
        /// </summary>
        public void Focus(string propertyName)
        {
            RaisePropertyChanged(propertyName);
        }
        #endregion
    }
}
