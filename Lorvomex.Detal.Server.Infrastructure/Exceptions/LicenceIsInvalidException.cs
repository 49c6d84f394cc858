/*
 * Groups the licence rejections under one abstract base, so a caller can catch
 * LicenceIsInvalidException to handle any of the four cases. Each subclass has a fixed message: no
 * key given, key for another program, invalid key, and expired licence.
 */
namespace Lorvomex.Detal.Server.Infrastructure.Exceptions;

public abstract class LicenceIsInvalidException : Exception
{
	public LicenceIsInvalidException(string messsage) 
        : base(messsage) 
	{ 

	}
}

public class LicenceKeyIsEmptyException : LicenceIsInvalidException
{    public LicenceKeyIsEmptyException():base("Nie podano klucza licencji") 
    { 

    }
}

public class LicenceIsNotGoodException : LicenceIsInvalidException
{    public LicenceIsNotGoodException():base("Klucz licencji nie jest przeznaczony do programu Lorvomex Detal") 
    { 

    }
}

public class LicenceIsNotValidException : LicenceIsInvalidException
{    public LicenceIsNotValidException():base("Klucz licencji jest nie prawidłowy") 
    { 

    }
}

public class LicenceIsExpiredException : LicenceIsInvalidException
{    public LicenceIsExpiredException():base("Licencja wygasła") 
    { 

    }
}
