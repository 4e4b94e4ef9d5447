/*
 * Holds an empty class with only a default constructor.
 */
using GingerCore;
using GingerCore.Config;

namespace RaltaTec
{
	public class ParfumReferenceBook
	{
		public ParfumReferenceBook()
		{
		}
		
	}
}
