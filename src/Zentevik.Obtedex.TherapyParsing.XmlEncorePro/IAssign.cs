/*
 * Declares one parameterless Assign operation for classes that assign parsed data.
 */
namespace Zentevik.Obtedex.TherapyParsing.XmlEncorePro
{
	public interface IAssign
	{
		void Assign();
	}
}
