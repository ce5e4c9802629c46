using System;
using System.Threading.Tasks;

namespace SmartSensor
{
    /// <summary>
    /// The signed-in user's alerts, as the body on 200 OK or the markers "Unauthorized" and
    /// "GeneralError".
    /// </summary>
    public class AlertService
    {
        public Task<string> GetAllAlertsForUser()
        {
            return new CommonService().GetWithLoginAsync(ServerDetail.Path_GetAllAlertsForUser);
        }

        public Task<string> GetAlertsForUserDevice(string eqpId)
        {
            return new CommonService().GetWithLoginAsync(ServerDetail.Path_GetAlertsForUserDevice + "?eqpId=" + Uri.EscapeDataString(eqpId));
        }
    }
}
