/*
 * Holds setup input in two groups: database connection settings and client/account manager
 * details, each created once and exposed through read-only properties.
 */
using Microsoft.AspNetCore.Mvc;
namespace Lorvomex.Detal.Server.WebApi.Pages.Initialize.Models
{
    public class SetupModel
    {
        public SetupDbModel Db { get; }
        public SetupSystemInformationModel SystemInformation { get; }

        /// <summary>
        /// Both groups are created here, so Db and SystemInformation are never null; having no
        /// setters, they can only have their fields filled, not be replaced.
        /// </summary>
        public SetupModel()
        {
            Db = new SetupDbModel();
            SystemInformation = new SetupSystemInformationModel();
        }

        public class SetupDbModel
        {
            public string SqlServer { get; set; }
            public string SqlUser { get; set; }
            public string SqlPassword { get; set; }
            public string DbName { get; set; }
        }

        public class SetupSystemInformationModel
        {
            public string ClientNumber { get; set; }
            public string AccountManagerName { get; set; }
            public string AccountManagerPhone { get; set; }
            public string AccountManagerEmail { get; set; }
        }
    }
}
