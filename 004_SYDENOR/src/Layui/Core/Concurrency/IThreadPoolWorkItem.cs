/*
 * Contract for a unit of work that a thread pool runs through Execute.
 */
namespace Layui.Core.Concurrency
{
	public interface IThreadPoolWorkItem
	{
		void Execute();
	}
}
