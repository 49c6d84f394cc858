using Lorvomex.Detal.Server.Auth.Abstractions;

namespace Lorvomex.Detal.Server.Auth;

/// <summary>
/// Sekcja ustawień "Jwt" (czytana przez <see cref="JwtOptions"/>)
/// </summary>
public class Jwt : JwtOptions
{
}
