namespace SPAInternal
{
	public enum MappingRelationship
	{
		NotIdentified,
		FlagField,
		TextField,
		Filter,
		NoMapping = NotIdentified,
		UseCustomFlagField = FlagField,
		UseCustomField = TextField,
		UseFilter = Filter
	}
}
