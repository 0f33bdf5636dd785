/*
 * Extends TestListControlModel, passing its three dependencies straight to the base constructor,
 * and adds two Catel registered properties, UserTicket and SelectedTopic. Both are read and
 * written through GetValue and SetValue, so their values live in the ModelBase value store.
 */
namespace Dorleria.NetExam.Models
{
    using Catel.Data;

    using Dorleria.NetExam.Service;

    using global::NetExam.DataAccess.DB.Data;

    using RalveVex.SharedDTO;

    public class TestEditorControlModel : TestListControlModel
    {
        public TestEditorControlModel(IGimsCatalogizer gimsCatalogizer, IUserTicketDbService userTicketDbService, InstructorPageControlModel instructorPageControlModel)
            : base(gimsCatalogizer, userTicketDbService, instructorPageControlModel)
        {
        }

        public static readonly PropertyData UserTicketProperty = RegisterProperty(nameof(UserTicket), typeof(GimsUserTicket));

        /// <summary>
        /// Registered with a null default value and a property-changed callback; that callback
        /// exits at once when the sender is not a TestEditorControlModel.
        /// </summary>
        public static readonly PropertyData SelectedTopicProperty = RegisterProperty(
            nameof(SelectedTopic),
            typeof(LeafGroup),
            null,
            (sender, args) =>
            {
                // HACK: В не предусмотренных кодом случаях, после того как модель уже инициализирована, необходимо пропускать выполнение этого обработчика сразу.
                var model = sender as TestEditorControlModel;
                if (model == null)
                {
                    return;
                }

                var newValue = args.NewValue as LeafGroup;
            });

        public GimsUserTicket UserTicket { get => GetValue<GimsUserTicket>(UserTicketProperty); set => SetValue(UserTicketProperty, value); }

        public LeafGroup SelectedTopic { get => GetValue<LeafGroup>(SelectedTopicProperty); set => SetValue(SelectedTopicProperty, value); }
    }
}
