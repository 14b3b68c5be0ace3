/*
 * A list of string lists that can also be read and written through an ETranslationLocation or a
 * collection name instead of an integer index.
 */
using System.Collections.Generic;

namespace ObviVan.Smse.Interface
{
	public interface ITranslationList : IList<IList<string>>
	{
		IList<string> this[ ETranslationLocation type ] { get; set; }
	
		/// <summary>
		/// Returns a single string picked by location and position within that location's list.
		/// </summary>
		string Get( ETranslationLocation location, int index );
	
		void Insert( ETranslationLocation location, IList<string> item );
	
		void Insert( string collection, IList<string> item );
	}
}
