/*
 * Response for a department listing that wraps a read-only list of nested Department items, each
 * with an id, a code and a name.
 */
using Lorvomex.Detal.Server.Shared.Interfaces;

namespace Lorvomex.Detal.Server.Application.Features.Common.Responses;

public class RetrieveAllDepartmentsQueryReponse
{
	public IReadOnlyList<Department> Departments { get; }

	public RetrieveAllDepartmentsQueryReponse(IReadOnlyList<Department> departments)
	{
		// A null list becomes an empty one, so callers need no null check.
		Departments = departments ?? new List<Department>();
	}

	public class Department : IHasId
	{
		public int Id { get; init; }
		public string Code { get; init; }
		public string Name { get; init; }

		public override string ToString() => $"[{Code}] {Name}";
	}
}
