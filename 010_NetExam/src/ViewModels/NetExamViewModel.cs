/*
 * Declares an enum naming two kinds of test.
 */
namespace Dorleria.NetExam.ViewModels
{
	public enum ETestTypes
	{
		/// <summary>
		/// Value 0, so an unassigned ETestTypes defaults to Methods.
		/// </summary>
		Methods,
		InnerExam
	}
}
