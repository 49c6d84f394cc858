/*
 * Holds a contractor contact's email and phone. Contractor.New copies Phone into Telephone1.
 */
namespace Lorvomex.Detal.Server.Domain.Contractors.Business.Values;

public class ContactPerson
{
    public string Email { get; set; }
    public string Phone { get; set; }

    public ContactPerson(string email, string phone)
    {
        Email = email;
        Phone = phone;
    }
}
