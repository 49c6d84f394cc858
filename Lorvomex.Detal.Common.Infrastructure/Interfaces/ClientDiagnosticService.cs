/*
 * Holds one diagnostic file's name and text content as an immutable record.
 */
namespace Lorvomex.Detal.Common.Infrastructure.Interfaces;

public sealed record ClientDiagnosticArtifact(string FileName, string Content);
