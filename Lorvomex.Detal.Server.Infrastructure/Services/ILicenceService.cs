/*
 * Declares access to the licence, its test and validity checks, and updating it from a key with an
 * optional nip.
 */
using Lorvomex.Detal.DataAccess.Abstractions;

namespace Lorvomex.Detal.Server.Infrastructure.Services;

public interface ILicenceService
{
    Licence GetLicence();
    bool IsTest();
    bool IsValid();
    void Update(string key, string nip = null);
}
