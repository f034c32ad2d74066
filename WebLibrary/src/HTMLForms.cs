/*
 * Keeps HTMLForm objects keyed by form name on top of DictionaryBase, and the protected hooks
 * reject a non-string key or a non-HTMLForm value on every write. The string indexer returns null
 * for an unknown name. Its setter replaces an existing entry or adds a new one, so callers can
 * assign by name without checking first.
 */
using System;
using System.Collections;

namespace WebLibrary{
public class HTMLForms: DictionaryBase {
public void Add(string FormName, HTMLForm value) {
Dictionary.Add( FormName, value );
}
public bool Contains(string FormName) {
return Dictionary.Contains( FormName );
}
protected override void OnInsert(Object FormName, Object value) {
if ( !(FormName is string) )
throw new ArgumentException( "FormName must be of type string.", "FormName" );
if ( !(value is HTMLForm) )
throw new ArgumentException( "value must be of type HTMLForm.", "value" );
}
protected override void OnRemove(Object FormName, Object value) {
if ( !(FormName is string) )
throw new ArgumentException( "FormName must be of type string.", "FormName" );
}
protected override void OnSet(Object FormName, Object oldValue, Object newValue) {
if ( !(FormName is string) )
throw new ArgumentException( "FormName must be of type string.", "FormName" );
if ( !(newValue is HTMLForm) )
throw new ArgumentException( "newValue must be of type HTMLForm.", "newValue" );
}
protected override void OnValidate(Object FormName, Object value) {
if ( !(FormName is string) )
throw new ArgumentException( "FormName must be of type string.", "FormName" );
if ( !(value is HTMLForm) )
throw new ArgumentException( "value must be of type HTMLForm.", "value" );
}
/// <summary>
/// Removing an absent form name is silently ignored.
/// </summary>
public void Remove(string FormName) {
if (Dictionary.Contains( FormName ))
Dictionary.Remove( FormName );
}
public bool IsSynchronized {
get{ return Dictionary.IsSynchronized; }
}
public HTMLForm this[ string FormName ] {
get {
// An unknown name gives null rather than an exception, so callers must check the result before
// using it.
if (Dictionary.Contains( FormName ))
return (HTMLForm)Dictionary[FormName];
else
return null;
}
// Both branches pass through OnValidate, and null is not HTMLForm. Assigning null therefore throws
// ArgumentException instead of clearing or adding an entry.
set {
if (Dictionary.Contains( FormName ))
Dictionary[FormName] = value ;
else
Add( FormName, value );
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
