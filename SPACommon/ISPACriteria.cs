/*
 * Declares the contract of a criteria plug-in: PerformCalculation scores a task list with the
 * project's information, and the score, matched and total counts and marked tasks are read through
 * separate getters, alongside Reset, inputs and default scoring.
 */
using System.Collections.Generic;

namespace SPACommon
{
    /// <summary>
    /// A criteria plug-in: scores a list of tasks.
    /// </summary>
    public interface ISPACriteria
    {
        string CriteriaName();
        string Author();
        string Description();
        string Version();
        string id();
        bool PerformCalculation(List<IBelrovelTask> tasks, ProjectInformation projectInformation);
        float GetScore();
        int GetMatched();
        int GetTotal();
        List<string> GetMarkedTasks();
        void Reset();
        string LastError();
        bool HasInputs();
        List<CriteriaInput> GetInputs();
        void SetInputs(List<CriteriaInput> inputs);
        ScoringStructure GetDefaultScoring();
        string AdditionalInformation();
        ScoreType CriteriaScoreType();
    }
}
