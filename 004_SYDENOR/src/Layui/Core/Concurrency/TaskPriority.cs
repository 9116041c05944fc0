/*
 * Three priority levels, declared in the order Low, Normal, High, so Low is 0.
 */
namespace Layui.Core.Concurrency
{
	public enum TaskPriority
	{
		Low,
		Normal,
		High
	}
}
