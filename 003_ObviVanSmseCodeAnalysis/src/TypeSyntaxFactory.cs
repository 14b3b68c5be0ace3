using System;
using System.Linq;
using Microsoft.CodeAnalysis.VisualBasic;
using Microsoft.CodeAnalysis.VisualBasic.Syntax;

namespace ObviVan.Smse.CodeAnalysis{
    public static class TypeSyntaxFactory{
        /// <summary>
        /// Builds a type name string: non-generic types carry the namespace, while generic ones use
        /// the bare name with arguments, such as "List&lt;System.Int32&gt;". Nested types use '.'
        /// in place of '+'.
        /// </summary>
        public static string AsTypeString(this Type type){
            var typeName = type.Name.Replace('+', '.');
            if (!type.IsGenericType)
                return type.Namespace + "." + typeName;

            // Strips the arity suffix, so "List`1" becomes "List".
            typeName = typeName.Substring(0, typeName.IndexOf("`", StringComparison.Ordinal));
            var arguments = type.GetGenericArguments();

            return typeName + "<" + string.Join(",", arguments.Select(AsTypeString)) + ">";
        }

        /// <summary>
        /// Same naming as AsTypeString, but generic names keep their namespace and void is handled
        /// apart.
        /// </summary>
        public static TypeSyntax AsTypeSyntax(this Type type){
            var typeName = type.Name.Replace('+', '.');
            if (type.IsGenericType){
                typeName = typeName.Substring(0, typeName.IndexOf("`", StringComparison.Ordinal));
                var arguments = type.GetGenericArguments();
                return SyntaxFactory.GenericName(SyntaxFactory.Identifier(type.Namespace + "." + typeName),
                    SyntaxFactory.TypeArgumentList(SyntaxFactory.SeparatedList(arguments.Select(AsTypeSyntax))));
            }

            // void has no Visual Basic type name, so the text "void" is parsed without a
            // namespace.
            if (typeof(void) == type)
                return SyntaxFactory.ParseTypeName("void");
            else
                return SyntaxFactory.ParseTypeName(type.Namespace + "." + typeName);
        }


        public static TypeSyntax GetTypeSyntax(string identifier){
            return SyntaxFactory.IdentifierName(SyntaxFactory.Identifier(identifier));
        }

        public static TypeSyntax GetTypeSyntax(string identifier, params string[] arguments){
            return GetTypeSyntax(identifier, arguments.Select(GetTypeSyntax).ToArray());
        }

        /// <summary>
        /// Generic arguments are rebuilt through this method again, so nested generics go through
        /// the same construction.
        /// </summary>
        public static TypeSyntax GetTypeSyntax(string identifier, params TypeSyntax[] arguments){
            return SyntaxFactory.GenericName(SyntaxFactory.Identifier(identifier),
                SyntaxFactory.TypeArgumentList(SyntaxFactory.SeparatedList(arguments.Select(x =>{
                    if (x is GenericNameSyntax genericName)
                        return GetTypeSyntax(genericName.Identifier.ToString(),
                            genericName.TypeArgumentList.Arguments.ToArray());
                    return x;
                }))));
        }
    }
}
