/*
 * Describes one trading terminal: account number, broker, install path, server and time zone, an
 * optional minute offset, a stopped flag, password and currency.
 */
namespace BusinessObjects.BusinessObjects;

public class Terminal
{
	public int Id { get; set; }

	public long AccountNumber { get; set; }

	public string Broker { get; set; }

	public string FullPath { get; set; }

	public string CodeBase { get; set; }

	public string Server { get; set; }

	public string ServerTz { get; set; }

	public int? TimeOffsetMinutes { get; set; }

	public bool Stopped { get; set; }

	public string Password { get; set; }

	public string Currency { get; set; }
}
