/*
 * Abstracts supplying a VistaSoftInfo value synchronously, without a cancellation token.
 */
namespace Lordatec.CloudDrive.Agent.Service.LordatecId;

public interface IProvideVistaSoftInfo
{
	VistaSoftInfo GetVistaSoftInfo();
}
