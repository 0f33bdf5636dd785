/*
 * Shows one exam client as a bindable row: its name, terminal number, connection flags, status and
 * a status picture and text. The constructor fills these from a ClientModel and the localization
 * service. When ClientStatus changes, a callback looks up the matching text and image in two
 * dictionaries. The static image map is shared by all instances. The text map is built per
 * instance in the constructor, and the callback depends on it.
 */
using System;
using System.Collections.Generic;
using Dorleria.Toolkit.Localization;
using Dorleria.Toolkit.WMI;
using Dorleria.NetExam.Models;
using Catel.Data;
using Catel.Logging;
using Catel.MVVM;
using ILogger = NLog.ILogger;

namespace Dorleria.NetExam.ViewModels
{
    public class ClientViewModel : ViewModelBase
    {
        private readonly ILocalizationService _localizationService;
        /// <summary>
        /// Built in the constructor from the localization service. The ClientStatus callback reads
        /// it, so ClientStatus must not change before the constructor has assigned it, or the
        /// lookup dereferences null.
        /// </summary>
        private readonly IDictionary<ClientStatus, string> StatusToStringDict;

        private static readonly ILogger Logger = NLog.LogManager.GetCurrentClassLogger();
        
        /// <summary>
        /// Some statuses share a picture: Off and RecoveryConnection, WaitIsItYou and ViewInfo, and
        /// ProcessingTicket and ProcessingTicketBonus. A status with no entry here makes the
        /// ClientStatus callback throw KeyNotFoundException.
        /// </summary>
        private static readonly IDictionary<ClientStatus, Uri> StatusToStringImage = 
            new Dictionary<ClientStatus, Uri>()
            { 
                { ClientStatus.Off, new Uri("/NetExam;component/Pics/rmk_off.png", UriKind.Relative) },     
                { ClientStatus.RecoveryConnection, new Uri("/NetExam;component/Pics/rmk_off.png", UriKind.Relative)},     
                { ClientStatus.Ready, new Uri("/NetExam;component/Pics/rmk_on.png", UriKind.Relative)},    
                { ClientStatus.WaitIsItYou, new Uri("/NetExam;component/Pics/rmk_wait.png", UriKind.Relative)},     
                { ClientStatus.ViewInfo, new Uri("/NetExam;component/Pics/rmk_wait.png", UriKind.Relative)},     
                { ClientStatus.ProcessingTicket, new Uri("/NetExam;component/Pics/rmk_exam.png", UriKind.Relative)},     
                { ClientStatus.Success, new Uri("/NetExam;component/Pics/rmk_right.png", UriKind.Relative)},     
                { ClientStatus.Fail, new Uri("/NetExam;component/Pics/rmk_wrong.png", UriKind.Relative)},
                { ClientStatus.ProcessingTicketBonus, new Uri("/NetExam;component/Pics/rmk_exam.png", UriKind.Relative)}
            };

        #region Properties
        public static readonly PropertyData NameProperty = RegisterProperty(nameof(Name), typeof(string), null, true, true, true);
        public string Name
        {
            get { return GetValue<string>(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        public static readonly PropertyData TerminalNumProperty = RegisterProperty(nameof(TerminalNum), typeof(int), null, true, true, true);
        public int TerminalNum
        {
            get { return GetValue<int>(TerminalNumProperty); }
            set { SetValue(TerminalNumProperty, value); }
        }

        public static readonly PropertyData IsConnectedProperty = RegisterProperty(nameof(IsConnected), typeof(bool), null, true, true, true);
        public bool IsConnected
        {
            get { return GetValue<bool>(IsConnectedProperty); }
            set { SetValue(IsConnectedProperty, value); }
        }

        public static readonly PropertyData CanTurnOffProperty = RegisterProperty(nameof(CanTurnOff), typeof(bool), null, true, true, true);
        public bool CanTurnOff
        {
            get { return GetValue<bool>(CanTurnOffProperty); }
            set { SetValue(CanTurnOffProperty, value);}
         }

        /// <summary>
        /// Runs on every change and keeps the text and image in step with the status. Example:
        /// setting Success puts the Lesson.Success text into TestingStatusString and the
        /// rmk_right.png URI into StatusImage.
        /// </summary>
        public static readonly PropertyData ClientStatusProperty = RegisterProperty(nameof(ClientStatus), typeof(ClientStatus), null,
            (sender, args) =>
            {
                var clientViewModel = sender as ClientViewModel;
                // The callback is static, so it first recovers the instance from sender and
                // ignores any other sender type.
                if (clientViewModel == null) return;

                var clientStatus = (ClientStatus) args.NewValue;

                clientViewModel.TestingStatusString = clientViewModel.StatusToStringDict[clientStatus];

                clientViewModel.StatusImage = StatusToStringImage[clientStatus];
            },
            true, true, true);
        public ClientStatus ClientStatus
        {
            get { return GetValue<ClientStatus>(ClientStatusProperty); }
            set { SetValue(ClientStatusProperty, value); }
        }

        public static readonly PropertyData StatusImageProperty = RegisterProperty(nameof(StatusImage), typeof(Uri), null, true, true, true);
        public Uri StatusImage
        {
            get { return GetValue<Uri>(StatusImageProperty); }
            set { SetValue(StatusImageProperty, value); }
        }

        public static readonly PropertyData TestingStatusStringProperty = RegisterProperty(nameof(TestingStatusString), typeof(string), null, true, true, true);
        public string TestingStatusString
        {
            get { return GetValue<string>(TestingStatusStringProperty); }
            set { SetValue(TestingStatusStringProperty, value); }
        }

        public static readonly PropertyData ClientModelProperty = RegisterProperty(nameof(ClientModel), typeof(ClientModel), null, true, true, true);
        /// <summary>
        /// Marks the client data as the Catel model of this view model. The private setter leaves
        /// the constructor as the only place that assigns it.
        /// </summary>
        [Model]
        public ClientModel ClientModel
        {
            get { return GetValue<ClientModel>(ClientModelProperty); }
            private set { SetValue(ClientModelProperty, value); }
        }
        #endregion
        public ClientViewModel(ClientModel clientModel, ILocalizationService localizationService)
        {
            _localizationService = localizationService;
            // Name keeps the raw ID even when the ID is not numeric.
            Name = clientModel.ID;

            // Example: ID "7" gives TerminalNum 7. An ID like "PC-7", or a null one, fails to
            // parse. The exception is logged, TerminalNum falls back to 0, and construction
            // continues.
            try
            {
                TerminalNum = int.Parse(clientModel.ID);
            }
            catch (Exception ex)
            {
                TerminalNum = 0;
                Logger.Error(ex);
            }
            ClientModel = clientModel;

            // Each status gets text looked up by a Lesson.* key, with a literal default passed
            // alongside. ProcessingTicketBonus reuses the Lesson.ProcessingTicket key, so both
            // statuses show the same text.
            StatusToStringDict =
                new Dictionary<ClientStatus, string>
                {
                    {ClientStatus.Off, _localizationService.GetValueOrDefault("Lesson.NoConnection", "Нет соединения")},
                    {
                        ClientStatus.RecoveryConnection,
                        _localizationService.GetValueOrDefault("Lesson.RecoverConnection", "Восстановление соединения")
                    },
                    {ClientStatus.Ready, _localizationService.GetValueOrDefault("Lesson.Default", "Готов к работе")},
                    {
                        ClientStatus.WaitIsItYou,
                        _localizationService.GetValueOrDefault("Lesson.WaitIsItYou", "Подтверждение данных")
                    },
                    {ClientStatus.ViewInfo, _localizationService.GetValueOrDefault("Lesson.ViewInfo", "Ознакомление с инструкцией")},
                    {
                        ClientStatus.ProcessingTicket,
                        _localizationService.GetValueOrDefault("Lesson.ProcessingTicket", "Тестирование")
                    },
                    {ClientStatus.Success, _localizationService.GetValueOrDefault("Lesson.Success", "Оценка: cдал")},
                    {ClientStatus.Fail, _localizationService.GetValueOrDefault("Lesson.Fail", "Оценка: не сдал")},
                    {ClientStatus.ProcessingTicketBonus,
                        _localizationService.GetValueOrDefault("Lesson.ProcessingTicket", "Тестирование") }
            };

            var localPCUniqueID = MachineInfo.GetPCUniqueID();
            // CanTurnOff is false only when the client's stored PC identifier equals the one
            // MachineInfo reports for the local machine.
            CanTurnOff = ClientModel.UniquePCIndentifier != localPCUniqueID;
        }
    }
}
