using System.Threading.Tasks;

namespace SmartSensor.Services
{
    public class AccountService
    {
        /// <summary>
        /// The terms paragraphs as JSON, or the markers "Unauthorized" and "GeneralError".
        /// </summary>
        public Task<string> GetTermsAndConditions()
        {
            return new CommonService().GetWithLoginAsync(ServerDetail.Path_GetTermsAndConditions);
        }
    }
}
