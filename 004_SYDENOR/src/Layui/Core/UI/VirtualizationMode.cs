/*
 * Four virtualization choices, None, DataVirtualization, UIVirtualization and Hybrid, numbered 0
 * to 3.
 */
namespace Layui.Core.UI
{
	public enum VirtualizationMode
	{
		None,
		DataVirtualization,
		UIVirtualization,
		Hybrid
	}
}
