/*
 * Holds a contractor's identity, name parts and address for display and editing. The name setters
 * keep derived values in step until the user overrides them: Code follows Name, and Name follows
 * "Surname FirstName". ShortName, StreetFull and CityFull are computed from the stored fields each
 * time they are read.
 */
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Common.UI.ViewModels;

public class ContractorViewModel
{
    private string name = string.Empty;

    private string firstName = string.Empty;

    private string surname = string.Empty;

    public int Id { get; set; }

    public string Code { get; set; } = string.Empty;

    public LorvomexEnums.ContractorKindType ContractorKindType { get; set; }

    public string Name
    {
        get
        {
            return name;
        }

        // Code follows the new name while Code is empty or still equals the old name. For example,
        // setting Name to "Acme" with an empty Code gives Code "Acme", and renaming to "Acme Ltd"
        // updates Code too. Once Code is set to something else, such as "A1", it stays unchanged.
        set
        {
            if (string.IsNullOrEmpty(Code) || name.Equals(Code))
            {
                name = value;
                Code = name;
            }
            else
                name = value;
        }
    }

    public string FirstName
    {
        get
        {
            return firstName;
        }

        // Name is rebuilt only while it is empty or still equals a value derived from the old name
        // parts. Starting empty, FirstName "Jan" gives Name "Jan". Then Surname "Kowal" gives
        // "Kowal Jan", and Code follows through the Name setter.
        set
        {
            if (string.IsNullOrEmpty(Name) || firstName.Equals(Name) || Surname.Equals(Name) || Name.Equals(Surname + ' ' + firstName))
            {
                firstName = value;

                if (string.IsNullOrEmpty(Surname))
                    Name = FirstName;
                else
                    Name = Surname + ' ' + firstName;
            }
            else
                firstName = value;
        }
    }

    public string Surname
    {
        get
        {
            return surname;
        }

        // The check builds Surname plus firstName before the new surname is stored, so it compares
        // Name against the old surname.
        set
        {
            if (string.IsNullOrEmpty(Name) || surname.Equals(Name) || FirstName.Equals(Name) || Name.Equals(Surname + ' ' + firstName))
            {
                surname = value;

                if (string.IsNullOrEmpty(FirstName))
                    Name = Name = surname;
                else
                    Name = surname + ' ' + FirstName;
            }
            else
                surname = value;
        }
    }

    /// <summary>
    /// Names of 20 characters or fewer are returned unchanged. A longer name, for example one of 25
    /// characters, becomes its first 17 characters plus "...", which is exactly 20.
    /// </summary>
    public string ShortName
    {
        get
        {
            if (string.IsNullOrEmpty(Name))
            {
                return Name;
            }

            if (Name.Length <= 20)
            {
                return Name;
            }

            return Name.Substring(0, 17) + "...";
        }
    }

    public string? NIP { get; set; }

    public string? Pesel { get; set; }

    /// <summary>
    /// Street "Lipowa", HouseNo "5" and ApartmentNo "12" give "Lipowa 5/12". Parts that are null or
    /// empty are skipped with their separator, and a null Street with HouseNo "5" gives " 5".
    /// </summary>
    public string StreetFull
    {
        get
        {
            string result = Street;
            if (!string.IsNullOrEmpty(HouseNo))
            {
                result = result + " " + HouseNo;
            }
            if (!string.IsNullOrEmpty(ApartmentNo))
            {
                result = result + "/" + ApartmentNo;
            }

            return result;
        }
    }

    /// <summary>
    /// The space is always present, so the result is " " when both parts are null.
    /// </summary>
    public string CityFull => $"{PostCode} {City}";


    public string Country { get; set; } = "PL";

    public string? HouseNo { get; set; }

    public string? ApartmentNo { get; set; }

    public string? PostCode { get; set; }

    public string? Province { get; set; }

    public string? District { get; set; }

    public string? Commune { get; set; }

    public string? City { get; set; }

    public string? PostOffice { get; set; }

    public string? Street { get; set; }

    public string? Email { get; set; }

    public string? Phone { get; set; }

    public int Discount { get; set; }

    public string? CardNumber { get; set; }
}
