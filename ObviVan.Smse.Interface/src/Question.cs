/*
 * Holds the data for one question and its scenario as settable properties that implement
 * IQuestion. The ten-argument constructor fills product, names, folder, description, script,
 * answers and the nullable ids. The longer constructor chains to it and also sets Instructions and
 * SampleDocs, and the parameterless one leaves every property null.
 */
using System.Collections.Generic;

namespace ObviVan.Smse.Interface
{
	public class Question : IQuestion
    {
        public Question( string product, string questionName, string sampleDocsFolder, string scenarioDescription, string scenarioName, string script, string answers, int? questionId, int? version, int? scenarioId )
        {
            Product = product;
            QuestionName = questionName;
            SampleDocsFolder = sampleDocsFolder;
            ScenarioDescription = scenarioDescription;
            ScenarioName = scenarioName;
            Script = script;
            Answers = answers;
            QuestionId = questionId;
            Version = version;
            ScenarioId = scenarioId;
        }
        /// <summary>
        /// Chaining through this(...) runs the ten-argument constructor first, before this body
        /// adds Instructions and SampleDocs.
        /// </summary>
        public Question( (int, string)?[] instructions, IList<string> sampleDocs, string product, string questionName, string sampleDocsFolder, string scenarioDescription, string scenarioName, string script, string answers, int? questionId, int? version, int? scenarioId )
            : this(product, questionName, sampleDocsFolder, scenarioDescription, scenarioName, script, answers, questionId, version, scenarioId)
        {
            Instructions = instructions;
            SampleDocs = sampleDocs;
            Product = product;
            QuestionName = questionName;
            SampleDocsFolder = sampleDocsFolder;
            ScenarioDescription = scenarioDescription;
            ScenarioName = scenarioName;
            Script = script;
            Answers = answers;
            QuestionId = questionId;
            Version = version;
            ScenarioId = scenarioId;
        }
        /// <summary>
        /// Gives null for every property, including the int? ids, so callers using object
        /// initializers set only what they need.
        /// </summary>
        public Question()
        {
        }


        public (int, string)?[] Instructions					{ get; set; }
		public IList<string> SampleDocs							{ get; set; }
		public string Answers									{ get; set; }
		public string Product									{ get; set; }
		/// <summary>
		/// QuestionId, ScenarioId and Version are nullable, so null can stand for a missing number
		/// instead of 0.
		/// </summary>
		public int? QuestionId										{ get; set; }
		public string QuestionName								{ get; set; }
		public string ScenarioDescription						{ get; set; }
		public int? ScenarioId										{ get; set; }
		public string ScenarioName								{ get; set; }
		public string Script									{ get; set; }
		public int? Version										{ get; set; }
		public string SampleDocsFolder							{ get; set; }
	}
}
