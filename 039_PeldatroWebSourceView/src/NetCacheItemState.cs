/*
 * Names the three states of a network cache item: request pending, answered successfully, or
 * failed.
 */
namespace Peldatro.WebSourceView
{
	public enum NetCacheItemState
	{
		Requesting,
		SuccessResponse,
		FailedResponse
	}
}
