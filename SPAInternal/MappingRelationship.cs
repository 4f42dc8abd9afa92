/*
 * Lists the kinds of mapping relationship: none identified, flag field, text field or filter.
 */
namespace SPAInternal
{
	public enum MappingRelationship
	{
		NotIdentified,
		FlagField,
		TextField,
		Filter
	}
}
