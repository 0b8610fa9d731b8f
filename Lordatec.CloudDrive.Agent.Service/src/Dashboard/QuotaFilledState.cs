/*
 * Grades how full a quota is as low, medium or high.
 */
namespace Lordatec.CloudDrive.Agent.Service.Dashboard;

public enum QuotaFilledState
{
	Low, Medium, High
}
