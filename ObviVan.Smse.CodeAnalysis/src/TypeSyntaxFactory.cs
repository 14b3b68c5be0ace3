using System;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.VisualBasic;
using Microsoft.CodeAnalysis.VisualBasic.Syntax;

namespace ObviVan.Smse.CodeAnalysis{
    public static class TypeSyntaxFactory{
        /// <summary>
        /// Builds a type name string: non-generic types carry the namespace, while generic ones use
        /// the bare name with arguments, such as "List&lt;System.Int32&gt;". Nested types follow
        /// their enclosing type and a '.', such as "List&lt;System.Int32&gt;.Enumerator".
        /// </summary>
        public static string AsTypeString(this Type type){
            var typeName = type.Name.Replace('+', '.');
            var (outer, arguments) = SplitNesting(type);
            if (arguments.Length == 0)
                return (outer == null ? type.Namespace : outer.AsTypeString()) + "." + typeName;

            // Strips the arity suffix, so "List`1" becomes "List".
            typeName = typeName.Substring(0, typeName.IndexOf("`", StringComparison.Ordinal));

            return (outer == null ? "" : outer.AsTypeString() + ".") + typeName + "<" + string.Join(",", arguments.Select(AsTypeString)) + ">";
        }

        /// <summary>
        /// Same naming as AsTypeString, but generic names keep their namespace and void is handled
        /// apart.
        /// </summary>
        public static TypeSyntax AsTypeSyntax(this Type type){
            var typeName = type.Name.Replace('+', '.');
            var (outer, arguments) = SplitNesting(type);
            var qualifier = outer == null ? type.Namespace : outer.AsTypeSyntax().NormalizeWhitespace().ToString();
            if (arguments.Length > 0){
                typeName = typeName.Substring(0, typeName.IndexOf("`", StringComparison.Ordinal));
                return SyntaxFactory.GenericName(SyntaxFactory.Identifier(qualifier + "." + typeName),
                    SyntaxFactory.TypeArgumentList(SyntaxFactory.SeparatedList(arguments.Select(AsTypeSyntax))));
            }

            // void has no Visual Basic type name, so the text "void" is parsed without a
            // namespace.
            if (typeof(void) == type)
                return SyntaxFactory.ParseTypeName("void");
            else
                return SyntaxFactory.ParseTypeName(qualifier + "." + typeName);
        }

        /// <summary>
        /// A nested type's enclosing type, closed over the leading generic arguments it declares,
        /// and the arguments left to the nested type itself; for other types null and all of them.
        /// </summary>
        private static (Type Outer, Type[] Arguments) SplitNesting(Type type){
            var arguments = type.GetGenericArguments();
            if (!type.IsNested || type.IsGenericParameter) return (null, arguments);
            var outer = type.DeclaringType;
            var count = outer.GetGenericArguments().Length;
            return (count > 0 ? outer.MakeGenericType(arguments.Take(count).ToArray()) : outer, arguments.Skip(count).ToArray());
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
