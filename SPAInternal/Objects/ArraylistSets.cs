/*
 * Declares shared set types: the kinds of project source, the kinds of set item, a GradingValues
 * record of left, middle and right doubles with grading type, score color count and score type,
 * and ISet, the name, description, id and kind contract that every set shares.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using PluginManager;
using SPACommon;

namespace SPAInternal.Objects
{
	public enum ProjectSetType
	{
		MicrosoftProject,
		Primavera
	}

	public enum SetItemType
	{
		AnalysisSet, ProjectSet, ReportSet
	}

	public struct GradingValues
	{
		public double LeftValue;

		public double MiddleValue;

		public double RightValue;

		public GradingType GradingType;

		public int ScoreColorCount;

		public ScoreType ScoreType;
	}
	public interface ISet
	{
		string Name { get; set; }
		string Description { get; set; }
		string Id { get; set; }
		SetItemType SetType { get; }
		bool Singleton { get; set; }
	}
}
