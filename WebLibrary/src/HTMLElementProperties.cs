/*
 * Keeps a set of HTMLElementProperty objects keyed by property name, and the string indexer reads
 * and writes each one's StrValue instead of the objects themselves. A write to a name not yet
 * present creates a new HTMLElementProperty under that name. The protected hooks check every write
 * that DictionaryBase passes to its inner table, including writes made through the non-generic
 * IDictionary interface.
 */
using System;
using System.Collections;

namespace WebLibrary{
public class HTMLElementProperties: DictionaryBase {
public void Add(string PropertyName, HTMLElementProperty value) {
Dictionary.Add( PropertyName, value );
}
public bool Contains(string PropertyName) {
return Dictionary.Contains( PropertyName );
}
/// <summary>
/// DictionaryBase calls these hooks before it changes the table, so a non-string key or a value of
/// any other type throws ArgumentException and nothing is stored.
/// </summary>
protected override void OnInsert(Object PropertyName, Object value) {
if ( !(PropertyName is string) )
throw new ArgumentException( "PropertyName must be of type string.", "PropertyName" );
if ( !(value is HTMLElementProperty) )
throw new ArgumentException( "value must be of type HTMLElementProperty.", "value" );
}
protected override void OnRemove(Object PropertyName, Object value) {
if ( !(PropertyName is string) )
throw new ArgumentException( "PropertyName must be of type string.", "PropertyName" );
}
protected override void OnSet(Object PropertyName, Object oldValue, Object newValue) {
if ( !(PropertyName is string) )
throw new ArgumentException( "PropertyName must be of type string.", "PropertyName" );
if ( !(newValue is HTMLElementProperty) )
throw new ArgumentException( "newValue must be of type HTMLElementProperty.", "newValue" );
}
protected override void OnValidate(Object PropertyName, Object value) {
if ( !(PropertyName is string) )
throw new ArgumentException( "PropertyName must be of type string.", "PropertyName" );
if ( !(value is HTMLElementProperty) )
throw new ArgumentException( "value must be of type HTMLElementProperty.", "value" );
}
/// <summary>
/// Removing a name that is not present does nothing.
/// </summary>
public void Remove(string PropertyName) {
if (Dictionary.Contains( PropertyName ))
Dictionary.Remove( PropertyName );
}
public bool IsSynchronized {
get{ return Dictionary.IsSynchronized; }
}
public string this[ string PropertyName ] {
get {
// A missing name returns "", so an absent property looks the same as one whose value is empty.
if (Dictionary.Contains( PropertyName ))
return ((HTMLElementProperty)Dictionary[PropertyName]).StrValue ;
else
return "";
}
// A null value is stored as string.Empty. An existing entry is changed in place, so any other
// holder of that same HTMLElementProperty sees the new text.
set {
if (Dictionary.Contains( PropertyName ))
((HTMLElementProperty)Dictionary[PropertyName]).StrValue = ( value == null ? string.Empty : value );
else
Add( PropertyName, new HTMLElementProperty( PropertyName,  (value == null ? string.Empty : value) ));
}
}
public ICollection Keys {
get {
return( Dictionary.Keys );
}
}
public object SyncRoot {
get{ return Dictionary.SyncRoot; }
}
public ICollection Values {
get {
return( Dictionary.Values );
}
}
}}
