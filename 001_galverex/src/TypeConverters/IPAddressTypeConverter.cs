/*
 * Turns text into an IPAddress, taking a literal address directly and otherwise resolving it as a
 * host name through a DNS lookup.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace galverex.TypeConverters
{
	public class IPAddressTypeConverter : TypeConverter
	{
		public IPAddressTypeConverter() : base(typeof(IPAddress), NamingConvention.Name)
		{ }

		public override object ConvertFromString(string value)
		{
			// Check first if the value is an ipaddress itself
			if (IPAddress.TryParse(value, out IPAddress result))
				return result;

			IPAddress[] addr = Dns.GetHostAddresses(value);
			// When several addresses come back, the first IPv4 one is chosen, and the first
			// address of all is the fallback.
			if (addr.Length == 1)
				return addr[0];
			else
			{
				foreach (IPAddress a in addr)
				{
					if (a.AddressFamily == AddressFamily.InterNetwork)
						return a;
				}
			}
			return addr[0];
		}

		public override string ConvertToString(object obj)
		{
			if(!(obj is IPAddress res))
				throw new ArgumentException("IPAddress expected");

			return res.ToString();
		}
	}
}
