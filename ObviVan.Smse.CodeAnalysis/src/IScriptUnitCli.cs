/*
 * Declares operations on questions identified by an integer id: printing help and instructions,
 * running one with optional validation, and registering questions.
 */
using ObviVan.Smse.Interface;

namespace ObviVan.Smse.CodeAnalysis{
    public interface IScriptUnitCli{
        void PrintHelp(int questionId);
        void PrintInstruction(int questionId);
        object RunQuestion(int questionId, bool validate = false);

        void AddQuestion(params IQuestion[] questions);
    }
}
