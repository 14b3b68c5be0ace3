/*
 * Assembles Visual Basic source for a partial wrapper class through Roslyn's SyntaxGenerator, or
 * takes ready-made source and only checks it. Callers chain AddUsing, AddNamespace, AddClass and
 * AddAuthorMethod, then call Build. AddClass has to come before AddAuthorMethod, because the
 * author-code cleanup reads the class name. Each author method becomes a QuestionN function plus
 * an AddValidateFunc registration, which Build places in a generated public constructor. Build
 * emits the imports, then the namespace wrapping the class (or the bare class), records syntax
 * diagnostics and stores the normalized text in Code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ObviVan.Smse.Interface;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Editing;
using Microsoft.CodeAnalysis.VisualBasic;
using Microsoft.CodeAnalysis.VisualBasic.Syntax;

namespace ObviVan.Smse.CodeAnalysis
{
    public class DynamicQuestionBuilder
    {
        /// <summary>
        /// Made for Visual Basic in the constructor, so every node this builder emits prints as VB
        /// syntax.
        /// </summary>
        private readonly SyntaxGenerator _generator;
        /// <summary>
        /// Stays null until AddClass; Build then replaces it with a copy holding the constructor
        /// and the question methods.
        /// </summary>
        private SyntaxNode _class;

        private readonly List<SyntaxNode> _classMembers = new List<SyntaxNode>();
        private SyntaxNode _namespace;
        /// <summary>
        /// Holds one AddValidateFunc call for each accepted AddAuthorMethod call, in call order;
        /// Build turns them into the constructor body.
        /// </summary>
        private readonly List<SyntaxNode> _scriptInvocations = new List<SyntaxNode>();
        private readonly List<SyntaxNode> _usings = new List<SyntaxNode>();

        public DynamicQuestionBuilder(string providedCode = null)
        {
            var workspace = new AdhocWorkspace();
            _generator = SyntaxGenerator.GetGenerator(workspace, "Visual Basic");
            // A non-empty providedCode sends Build down its parse-only branch, so anything added
            // through the Add methods never reaches the result.
            if (!string.IsNullOrEmpty(providedCode)) Code = providedCode;
        }

        public string Code { get; set; }

        public List<IDiagnosticInfo> Diagnostics { get; set; }

        public DynamicQuestionBuilder AddAuthorMethod(int id, string authorCode)
        {
            const string codeFormat = @"Public Function Question{0}() As Object
    If Parameters Is Nothing Then
        Return Nothing  
    End If
{1}
End Function

";

            // For id 3 this gives a function named Question3 that returns Nothing while Parameters
            // is Nothing and otherwise runs the cleaned author lines; Parameters is not declared
            // by this builder.
            var methodCode = string.Format(codeFormat, id, CleanAuthorScriptCode(authorCode));

            // Parsing as script lets the lone function stand without an enclosing class; First
            // throws if the text holds no method block.
            var methodParse = SyntaxFactory.ParseSyntaxTree(methodCode,
                new VisualBasicParseOptions(LanguageVersion.Latest, DocumentationMode.Parse, SourceCodeKind.Script));

            var root = methodParse.GetRoot();

            var methodSyntax = root.DescendantNodesAndSelf()
                .OfType<MethodBlockSyntax>().First();

            // note we don't care about import statements
            if (methodSyntax == null || _class == null) return this;

            _classMembers.Add(methodSyntax
                .WithTrailingTrivia(SyntaxFactory.EndOfLine("\r\n"))
                .NormalizeWhitespace("    ")
            );
            // For id 3 this prints as AddValidateFunc(3, AddressOf Question3), pairing the id with
            // a delegate to the method added above.
            _scriptInvocations.Add(_generator.InvocationExpression(
                _generator.IdentifierName("AddValidateFunc"),
                GetScriptTuple(id)
            ));
            return this;
        }

        public DynamicQuestionBuilder AddClass(string name, string baseType = null)
        {
            // Without a baseType the class inherits nothing.
            _class = _generator.ClassDeclaration(name, null, Accessibility.Public, DeclarationModifiers.Partial, baseType == null ? null : _generator.IdentifierName(baseType));
            return this;
        }

        public DynamicQuestionBuilder AddNamespace(string name)
        {
            _namespace = _generator.NamespaceDeclaration(name);
            return this;
        }

        public DynamicQuestionBuilder AddUsing(string namespaceName)
        {
            _usings.Add(_generator.NamespaceImportDeclaration(namespaceName));
            return this;
        }

        public string Build()
        {
            // Once a build has stored Code, a second Build call takes the else branch and reparses
            // the stored text instead of adding the members again.
            if (string.IsNullOrEmpty(Code)) // no code has been provided
            {
                // build the wrapper class
                var nodeList = new List<SyntaxNode>(_usings);
                if (_class != null)
                {
                    if (_scriptInvocations != null)
                    {
                        //get name of class!
                        string clsName = _class.DescendantNodesAndSelf().OfType<ClassBlockSyntax>().FirstOrDefault()?.BlockStatement.Identifier.Text;
                        if (!string.IsNullOrEmpty(clsName))
                        {
                            var partialConstructor = _generator.ConstructorDeclaration(clsName,
                                accessibility: Accessibility.Public,
                                statements: _scriptInvocations);
                            _class = _generator.AddMembers(_class, partialConstructor);
                        }
                    }

                    _class = _generator.AddMembers(_class, _classMembers);
                    if (_namespace != null) _namespace = _generator.AddMembers(_namespace, _class);
                }

                if (_namespace != null) nodeList.Add(_namespace);
                else if (_class != null) nodeList.Add(_class);

                var compilationUnit = _generator.CompilationUnit(nodeList);
                // These are syntax diagnostics only, converted through AsDiagnostic; no
                // compilation or type binding happens here.
                Diagnostics = compilationUnit.GetDiagnostics().Select(d=>d.AsDiagnostic()).ToList();
                Code = compilationUnit.NormalizeWhitespace("    ").GetText(Encoding.UTF8).ToString();
            }
            else
            {
                // we already have provided code
                var compilationUnit = SyntaxFactory.ParseCompilationUnit(Code);
                Diagnostics = compilationUnit.GetDiagnostics().Select(d => d.AsDiagnostic()).ToList();
            }

            return Code;
        }

        private string CleanAuthorScriptCode(String script)
        {
            String cleanedScript = script;

            string clsName = _class.DescendantNodesAndSelf().OfType<ClassBlockSyntax>().FirstOrDefault()
                ?.BlockStatement.Identifier.Text;

            // Plain text replacement: with class MyTest, DynamicQuestion.Value becomes
            // MyTest.Value, and any longer word containing DynamicQuestion changes too.
            if (!string.IsNullOrEmpty(clsName)) cleanedScript = cleanedScript.Replace("DynamicQuestion", clsName);
            
            cleanedScript = cleanedScript.Replace("My.Computer.FileSystem.FileExists", "System.IO.File.Exists");
            cleanedScript = cleanedScript.Replace("My.Computer.FileSystem.DeleteFile", "System.IO.File.Delete");
            return cleanedScript;
        }

        private SyntaxNode[] GetScriptTuple(int id)
        {
            return new[]
            {
                _generator.LiteralExpression(id),
                _generator.IdentifierName($"AddressOf Question{id}")
            };
        }
    }
}
