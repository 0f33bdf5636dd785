/*
 * Checks a reports web server by requesting its instructor list, and reports success only when the
 * reply is HTTP 200 with a non-empty list. Any other outcome is logged and returned as a FAILED
 * result with a localized message, whether it comes from a transport error, bad JSON or an empty
 * list.
 */
#region

using System;
using System.Collections.Generic;
using System.Net;
using Dorleria.Toolkit.Localization;
using Newtonsoft.Json;
using NetExamCommonUI;
using NetExamCommonUI.Enums;
using NetExamCommonUI.Services;
using NLog;
using ReportsWebServer.SharedDTO;

#endregion

namespace Dorleria.NetExam.Service;

public class ServerConnectionCheckService : IConnectionCheckService
{
    private static readonly ILogger s_logger = LogManager.GetCurrentClassLogger();

    private IRestService _restService;

    public ServerConnectionCheckService(IRestService restService)
    {
        _restService = restService;
    }

    private string CreateConnectionString(string serverName, int port)
    {
        return $"http://{serverName}:{port}";
    }

    public ConnectionResult TryConnect(string serverName, int port, params object[] additionalParameters)
    {
        try
        {
            RestAnswer response = _restService.SendGetRequest(CreateConnectionString(serverName, port) + "/users/instructorlist");
            // Both conditions must hold; a body of "[]" deserializes to a list with Count 0 and
            // falls through to the throw below.
            if (response.StatusCode == HttpStatusCode.OK &&
                JsonConvert.DeserializeObject<IList<InstructorData>>(response.Data).Count > 0)
            {
                return new ConnectionResult(EStatusConnection.OK,
                    LocalizationService.Instance.GetValueOrDefault("SettingsWindow.Connected", "Подключение установлено"));
            }
            else
            {
                // Throwing here sends a failed check through the same logging and FAILED path as
                // real connection errors.
                throw new Exception("Connection Error");
            }
        }
        catch (Exception e)
        {
            s_logger.Error(e);
            return new ConnectionResult(EStatusConnection.FAILED,
                LocalizationService.Instance.GetValueOrDefault("SettingsWindow.NoConnected", "Подключение не установлено"));
        }
    }
}
