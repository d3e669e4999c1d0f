/*
 * Cuts a text into pieces from a moving position: Get(n) takes the next n characters (Get(0)
 * takes none), Get(sep) the text up to the next separator and moves past it, or the rest when no
 * separator follows. Remaining counts the characters not taken yet.
 */
using System;

namespace De.Torderel.CPWS.Framework.Utils.Helpers
{
  public class Chunking
  {
    private readonly string _text;
    private int _pos;

    public Chunking( string text, int start )
    {
      _text = text ?? string.Empty;
      _pos = Math.Min( Math.Max( start, 0 ), _text.Length );
    }

    public int Remaining
    {
      get { return _text.Length - _pos; }
    }

    public string Get( int count )
    {
      count = Math.Min( Math.Max( count, 0 ), Remaining );
      var piece = _text.Substring( _pos, count );
      _pos += count;
      return piece;
    }

    public string Get( char sep )
    {
      var end = _text.IndexOf( sep, _pos );
      if( end < 0 )
      {
        end = _text.Length;
      }
      var piece = _text.Substring( _pos, end - _pos );
      _pos = Math.Min( end + 1, _text.Length );
      return piece;
    }
  }
}
