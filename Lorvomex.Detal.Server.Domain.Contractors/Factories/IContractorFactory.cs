/*
 * Build returns a metadata Contractor. Create makes an XDocument from a business Contractor, and
 * Update revises one.
 */
using Lorvomex.Detal.Server.Domain.Contractors.Metadata;
using System.Xml.Linq;

namespace Lorvomex.Detal.Server.Domain.Contractors.Factories;

public interface IContractorFactory
{
    Contractor Build();
    XDocument Create(Business.Contractor contractor);
    XDocument Update(XDocument xContractor, Business.Contractor contractor);
}
