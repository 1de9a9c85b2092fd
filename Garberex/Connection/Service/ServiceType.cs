/*
 * The HTTP method each service reports through its type property.
 */
namespace Garberex.Connection.Service
{
	// 通信方式
	public enum ServiceType
	{
		GET,
		POST,
	}
}
