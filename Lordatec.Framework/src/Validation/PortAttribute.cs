using System.ComponentModel.DataAnnotations;

namespace Lordatec.Framework.Validation;

[AttributeUsage(AttributeTargets.Property)]
[Immutable]
public sealed class PortAttribute : ValidationAttribute
{
    private const int Minimum = 0;
    /// <summary>
    /// Exclusive upper bound: valid ports are 0 to 65535 before the restricted list is applied.
    /// </summary>
    private const int Maximum = 65536;

    // https://developer.pidgin.im/wiki/DataStructures/FilteredPorts
    private static readonly ushort[] RestrictedPortsByWebkit =
    [
        1,      //TCP Port Service Multiplexer (TCPMUX)
        7,      //Echo Protocol
        9,      //Discard Protocol
        11,     //Active Users (systat service)
        13,     //Daytime Protocol
        15,     //Previously netstat service
        17,     //Quote of the Day
        19,     //Character Generator Protocol (CHARGEN)
        20,     //File Transfer Protocol (FTP) data transfer
        21,     //File Transfer Protocol (FTP) control (command)
        22,     //Secure Shell (SSH)
        23,     //Telnet protocol
        25,     //Simple Mail Transfer Protocol (SMTP)
        37,     //Time Protocol
        42,     //Host Name Server Protocol
        43,     //WHOIS protocol
        53,     //Domain Name System (DNS)
        77,     //Any private RJE service
        79,     //Finger protocol
        87,     //Any private terminal link
        95,     //Supdup protocol
        101,    //NIC host name server
        102,    //ISO-TSAP Class 0
        103,    //X.400 Standard
        104,    //ACR/NEMA Digital Imaging and Communications in Medicine (DICOM)
        109,    //Post Office Protocol v2|1
        110,    //Post Office Protocol v3
        111,    //Sun Microsystems Remote Procedure Call (ONC/RPC)
        113,    //Ident Authentication service / Auth protocol / AUTH protocol
        115,    //Simple File Transfer Protocol (SFTP)
        117,    //UUCP Mapping Project (path service)
        119,    //Network News Transfer Protocol (NNTP)
        123,    //Network Time Protocol (NTP)
        135,    //EPMAP (DCE/RPC Locator Service)/ Microsoft RPC locator service
        139,    //NetBIOS Session Service
        143,    //Internet Message Access Protocol (IMAP)
        179,    //Border Gateway Protocol (BGP)
        389,    //Lightweight Directory Access Protocol (LDAP)
        465,    //SMTP over SSL
        512,    //Berkeley rexecd for authenticated remote process execution
        513,    //Berkeley rlogin for password-less remote login
        514,    //Berkeley rshd for password-less remote execution & syslog
        515,    //Berkeley lpd line printer spooler
        526,    //Oracle database "Oracle ERP" management
        530,    //Sun RPC/NCS and remote procedure call server
        531,    //Chat - rendezvous socket for chat services
        532,    //UNIX-to-UNIX Copy Program (UUCP)
        540,    //Open Speed UUCP
        556,    //BSD port for Remote File System
        563,    //SNEWS (Secure News) over SSL
        587,    //SMTP over SSL
        601,    //Reliable syslog
        636,    //Lightweight Directory Access Protocol over SSL (LDAPS)
        993,    //Internet Message Access Protocol over SSL (IMAPS)
        995,    //Post Office Protocol 3 over SSL (POP3S)
        2049,   //Network File System (NFS)
        3659,   //exec / BSD process execution
        4045,   //lockd
        6000,   //X Window System (X11)
        6665,   //IRC message routing
        6666,   //IRC message routing
        6667,   //IRC message routing
        6668,   //IRC message routing
        6669,   //IRC message routing
        65535
    ];

    protected override ValidationResult? IsValid(object value, ValidationContext validationContext)
    {
        var message = MarkForNls.Nls["Port must be between {0} and {1}"];
        if (value == null)
        {
            var errorMessageTranslated = validationContext.TranslateValidationMessage(message, Minimum, Maximum);
            return new ValidationResult(errorMessageTranslated, validationContext.MemberName.AsIEnumerable());
        }

        // Blank strings are rejected with the range message because they cannot be parsed.
        if (value is string asString && string.IsNullOrWhiteSpace(asString))
        {
            var errorMessageTranslated = validationContext.TranslateValidationMessage(message, Minimum, Maximum);
            return new ValidationResult(errorMessageTranslated, validationContext.MemberName.AsIEnumerable());
        }

        var port = ConvertToInt(value);
        // Port 0 passes the range check, as it is not on the restricted list.
        if (port < Minimum || port >= Maximum)
        {
            var errorMessageTranslated = validationContext.TranslateValidationMessage(message, Minimum, Maximum);
            return new ValidationResult(errorMessageTranslated, validationContext.MemberName.AsIEnumerable());
        }

        var notAllowed = RestrictedPortsByWebkit.Any(notAllowedPort => port == notAllowedPort);
        if (notAllowed == false)
            return ValidationResult.Success;

        // This text is not marked for translation like the other messages.
        var portNumberMessage = validationContext.TranslateValidationMessage("Port number {0} is not allowed.", port);
        return new ValidationResult(portNumberMessage, validationContext.MemberName.AsIEnumerable());
    }

    /// <summary>
    /// Only int and numeric strings are accepted; long, ushort or other types throw instead of
    /// failing validation, and non-numeric text yields a value below the range.
    /// </summary>
    static int ConvertToInt(object value)
    {
        if (value is int intValue)
        {
            return intValue;
        }
        else if (value is string asString)
        {
            return int.TryParse(asString, out var parsed) ? parsed : Minimum - 1;
        }
        else
        {
            throw new InvalidOperationException($"Invalid data type for the given port. Was '{value.GetType().Name}', but only '{nameof(Int32)}' or '{nameof(String)}' are allowed.");
		}
    }

    /// <summary>
    /// The ushort cast wraps values outside 0 to 65535, e.g. 65536 becomes 0 and -1 becomes 65535,
    /// which is restricted.
    /// </summary>
    public static bool IsRestrictedPort(int port)
    {
        return RestrictedPortsByWebkit.Contains((ushort)port);
    }
}
