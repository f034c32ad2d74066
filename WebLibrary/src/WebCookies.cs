using System;
using System.Collections;

namespace WebLibrary
{
	/// <summary>Exposes cookies transmitted to the browser via HTTP.</summary>
	[Serializable]
	public class WebCookies : DictionaryBase, ICloneable 
	{
		/// <summary>Adds a cookie to the dictionary given its name and value.</summary>
    	/// <param name="CookieName">Name of the cookie.</param>
    	/// <param name="value">The cookie.</param>
		public void Add( string CookieName, WebCookie value )
		{
			// Adding a name already present throws ArgumentException. Use the indexer to replace a
			// cookie.
			Dictionary.Add( CookieName, value );
		}

		/// <summary>Makes a copy of the WebCookies object.</summary>
		/// <returns>A WebCookies instance that is a copy of the current WebCookies object</returns>
		public object Clone()
		{
			// The copy has its own dictionary but holds the same WebCookie instances, so changing
			// a cookie shows in both.
			WebCookies cookies = new WebCookies();
			foreach( string s in Keys )
			{
				cookies[ s ] = this[ s ];
			}
			return cookies;
		}

		/// <summary>Determines whether the dictionary contains a specific key.</summary>
		/// <param name="CookieName">The key to locate in the Dictionary.</param>
		/// <returns>true if the Dictionary contains an element with the specified key; otherwise, false.</returns>
		public bool Contains( string CookieName )
		{
			return Dictionary.Contains( CookieName );
		}

		/// <summary>Returns a value indicating whether access to the collection is synchronized (thread-safe).</summary>
		public bool IsSynchronized
		{
			get{ return Dictionary.IsSynchronized; }
		}

		/// <summary>Returns a WebCookie based on its name.</summary>
		public WebCookie this[ string CookieName ]
		{
			get
			{  
				// An unknown name yields null rather than throwing.
				if ( Dictionary.Contains( CookieName ) ) return (WebCookie)Dictionary[ CookieName ]; 
				else return null;
			}
			set
			{  
				// Setting adds a new name or overwrites an existing one. It never throws on
				// duplicates.
				if ( Dictionary.Contains( CookieName ) )
				{
					Dictionary[ CookieName ] = value;
				}
				else
				{
					Add( CookieName, value );
				}
			}
		}

		/// <summary>Returns a collection containing the keys of the dictionary.</summary>
		public ICollection Keys
		{
			get{ return Dictionary.Keys; }
		}

		/// <summary>Gets an object that can be used to synchronize access to the dictionary.</summary>
		public object SyncRoot
		{
			get{ return Dictionary.SyncRoot; }
		}

		/// <summary>Returns a collection containing the values in the dictionary.</summary>
		public ICollection Values
		{
			get{ return Dictionary.Values; }
		}

		/// <summary>Validates the key and value before an element is inserted.</summary>
		protected override void OnInsert( Object CookieName, Object value )
		{
			// Every insert goes through this check, so a null value is rejected because it is not
			// a WebCookie.
			if ( !(CookieName is string) )
				throw new ArgumentException( "CookieName must be of type string.", "CookieName" );
			if ( !(value is WebCookie) )
				throw new ArgumentException( "value must be of type WebCookie.", "value" );		
		}
 
		/// <summary>Validates the key before an element is removed.</summary>
		protected override void OnRemove( Object CookieName, Object value)
		{
			if (!(CookieName is string))
				throw new ArgumentException("CookieName must be of type string.", "CookieName");
		}
 
		/// <summary>Validates the key and new value before an element is set.</summary>
		protected override void OnSet( object CookieName, Object oldValue, Object newValue )
		{
			if ( !(CookieName is string) )
				throw new ArgumentException( "CookieName must be of type string.", "CookieName" );
			if ( !(newValue is WebCookie) )
				throw new ArgumentException( "newValue must be of type WebCookie.", "newValue" );
		}
 
		/// <summary>Validates the key and value of an element.</summary>
		protected override void OnValidate( Object CookieName, Object value )
		{
			if ( !(CookieName is string) )
				throw new ArgumentException( "CookieName must be of type string.", "CookieName" );
			if ( !(value is WebCookie) )
				throw new ArgumentException( "value must be of type WebCookie.", "value" );		
		}
		
		/// <summary>Removes the element with the specified key from the Dictionary.</summary>
    	/// <param name="CookieName">The key of the element to remove.</param>
		public void Remove( string CookieName )
		{
			Dictionary.Remove( CookieName );
		}
	}
}
