/*
 * Turns a licence query response into display values for a licence page, computing days-left text,
 * an expiry flag and a MudBlazor colour against today's local date.
 */
using MudBlazor;
using Lorvomex.Detal.Server.Application.Features.Auth.Responses;

namespace Lorvomex.Detal.Server.WebApi.Pages.Licence.Models;

public class LicenceModel
{
    public int UserLimit { get; private set; }
    public DateTime ExpireDate { get; private set; }
    public bool IsDemo { get; private set; }
    public string Nip { get; private set; }
    public string LicenceKey { get; private set; }

    /// <summary>
    /// A null response yields zero users, DateTime.MinValue expiry, non-demo and empty strings; the
    /// expiry keeps only its date part.
    /// </summary>
    public LicenceModel(RetrieveLicenceQueryResponse response)
    {
        this.UserLimit = response?.UserLimit ?? 0;
        this.ExpireDate = response?.ExpireDate.Date ?? DateTime.MinValue;
        this.IsDemo = response?.IsDemo ?? false;
        this.Nip = response?.Nip ?? string.Empty;
        this.LicenceKey = response?.LicenceKey ?? string.Empty;
    }
    private LicenceModel()
    {
        
    }

    public string DaysLeft
    {
        get
        {
            DateTime expireDate = this.ExpireDate;
            double           daysLeft   = (expireDate - DateTime.Now.Date).TotalDays;
            // Zero or negative days gives the expired label; expiry tomorrow gives 1 and the
            // singular word.
            return daysLeft <= 0 ? "WYGASŁA" : $"{daysLeft:n0} {(daysLeft == 1 ? "dzień" : "dni")}";
        }
    }
    public bool IsExpired => this.ExpireDate < DateTime.Now.Date;

    public Color DaysColor
    {
        get
        {
            int daysLeft = (int)(this.ExpireDate - DateTime.Now.Date).TotalDays;

            // Truncated to whole days, so 5 days falls in the 1–7 warning band.
            return daysLeft switch
            {
                <= 0    => Color.Error,
                <= 7    => Color.Warning,
                _       => Color.Primary
            };
        }
    }
    
    /// <summary>
    /// Uses the private constructor so the private setters can be set; expiry is SQL Server's
    /// earliest datetime.
    /// </summary>
    public static LicenceModel Empty(string nip) => new 
        LicenceModel
    {
        UserLimit = 0,
        ExpireDate = System.Data.SqlTypes.SqlDateTime.MinValue.Value,
        IsDemo = true,
        Nip = nip,
        LicenceKey = string.Empty
    };
}
