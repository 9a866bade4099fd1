/*
 * Declares entry points into the native library "bgtandroid" and the value types whose fields
 * mirror records that the native side lays out in unmanaged memory. ralvebex_parse takes pointers
 * to a file name, a head number and a RenderInfor block and returns a pointer; ralvebex_addKey and
 * ralvebex_free take a pointer parameter named msRender. The structs link to one another through
 * IntPtr fields, most paired with a length or count field, so reading them means marshaling each
 * record out of unmanaged memory. C# structs use sequential layout by default, so field order and
 * field types define the binary layout.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using RALVEBEXParse;

namespace RALVEBEXParse {
/// <summary>
/// Holds only static extern methods and nested struct types, so instances of this class carry no
/// state.
/// </summary>
public class RALVEBEXParse_Internal{ 
    /// <summary>
    /// Every argument except the two ints is a raw pointer, so the caller must place the file name,
    /// head number and RenderInfor in unmanaged memory before calling; the returned pointer is
    /// opaque here.
    /// </summary>
    [DllImport ("bgtandroid", EntryPoint = "ralvebex_parse")]
    public static extern IntPtr ralvebex_parse(IntPtr fileName,IntPtr headNum,IntPtr renderInfor,int type,int uniformFlag);

    /// <summary>
    /// The last argument is named lenOrKey, and the call has no return value, so any effect shows
    /// up only in native memory reached through msRender.
    /// </summary>
    [DllImport ("bgtandroid", EntryPoint = "ralvebex_addKey")]
    public static extern void ralvebex_addKey(IntPtr msRender,IntPtr indexArrPtr,IntPtr keyArrPtr,int lenOrKey);
    /// <summary>
    /// Declared to return a pointer even though it is named as a release call; the result is typed
    /// and ignored here only by the caller's choice.
    /// </summary>
    [DllImport ("bgtandroid", EntryPoint = "ralvebex_free")]
    public static extern IntPtr ralvebex_free(IntPtr msRender);


    /// <summary>
    /// Passes a float and a pointer-plus-length array; the int result comes straight back rather
    /// than through an out pointer.
    /// </summary>
    [DllImport ("bgtandroid", EntryPoint = "reuse_getValueIndex")]
    public static extern int reuse_getValueIndex(float y,IntPtr arr,int length);

    /// <summary>
    /// The array comes back as a pointer, and its element count is written through outLen, which
    /// must point at caller-owned memory sized for an int.
    /// </summary>
    [DllImport ("bgtandroid", EntryPoint = "reuse_createArr")]
    public static extern IntPtr reuse_createArr(float y,IntPtr arr,int length,float size,IntPtr outLen);

    /// <summary>
    /// Combines two pointer-plus-length arrays and reports the result's length through outLen, like
    /// reuse_createArr.
    /// </summary>
    [DllImport ("bgtandroid", EntryPoint = "reuse_calUnionArr")]
    public static extern IntPtr reuse_calUnionArr(IntPtr preArr,int preLength,IntPtr curArr,int curLength,IntPtr outLen);

    /// <summary>
    /// Takes the same four inputs as reuse_calUnionArr but returns only a length, so no array
    /// pointer is produced.
    /// </summary>
    [DllImport ("bgtandroid", EntryPoint = "reuse_calUnionLength")]
    public static extern int reuse_calUnionLength(IntPtr preArr,int preLength,IntPtr curArr,int curLength);

    /// <summary>
    /// Returns int rather than bool, so the caller does its own comparison on the number.
    /// </summary>
    [DllImport ("bgtandroid", EntryPoint = "reuse_isEqual")]  
	public static extern int reuse_isEqual(IntPtr arr1,int length1,IntPtr arr2,int length2);  


    /// <summary>
    /// Root record of a parsed result; each IntPtr array is read together with the count field
    /// beside it, such as trackRenderArr with trackNum.
    /// </summary>
    public struct MusicScoreRender{
		public IntPtr indexArr;
		public int indexLength;
		public IntPtr trackRenderArr;
		public int trackNum;
		public IntPtr measureRenderArr;
		public int measureRenderLength;
		public float totalTime;
		public int lyricsTrackIndex;
		public IntPtr render;
		public IntPtr renderStave;
		public IntPtr strYArr;
		public IntPtr yArr;
		public float borderSplitScaleY;
		public float alterSplitScaleY;
		public float totalWidth;
		public IntPtr measureWidthArr;
		public IntPtr measureWidthOffsetArr;
		public int strCount;
		public IntPtr _renderInfor;
		public float speed;


		/// <summary>
		/// These metadata fields are pointers into native memory rather than managed strings, so
		/// text must be copied out explicitly.
		/// </summary>
		public IntPtr version;
		public IntPtr title;
		public IntPtr subtitle;
		public IntPtr interpret;
		public IntPtr album;
		public IntPtr author;
		public IntPtr copyright;
		public IntPtr tablatureAuthor;
		public IntPtr tablatureInfor;

		public int tempo;
		/// <summary>
		/// Signed byte, so the key can hold negative values.
		/// </summary>
		public sbyte key;

		public IntPtr lyrics;
	};

	/// <summary>
	/// Per-track data; the beat, chord and lyrics arrays each have their own length plus parallel
	/// width and offset arrays.
	/// </summary>
	public struct TrackRender{
		public IntPtr beatRenderArr;
		public int beatRenderLength;
		public IntPtr beatWidthArr;
		public IntPtr beatWidthOffsetArr;
		public IntPtr beatTimeArr;
		public IntPtr beatTimeOffsetArr;
		public IntPtr chordRenderArr;
		public int chordRenderLength;
		public IntPtr chordWidthArr;
		public IntPtr chordWidthOffsetArr;
		public int hasChord;
		public IntPtr lyricsRenderArr;
		public int lyricsRenderLength;
		public IntPtr lyricsWidthArr;
		public IntPtr lyricsWidthOffsetArr;
		public int majorTempo;
		public int minUnitDuration;
		public IntPtr measureRenderArr;
		public int measureRenderLength;
		public float totalWidth;
		public IntPtr measureWidthArr;
		public IntPtr measureWidthOffsetArr;
		public IntPtr strYArr;
		public IntPtr yArr;
		public IntPtr name;
		public int instrument;
		/// <summary>
		/// byte fields occupy one byte in the layout; widening them to int or bool would shift
		/// every later field.
		/// </summary>
		public byte volume;
		public int stringNum;
		public int port;
		public int channel;
		public int channelE;
		public byte capo;
		public IntPtr tuneArr;
		public int _adKey;
		public int flag1;
		public int flag2;
		public IntPtr data1;
		public IntPtr data2;
	};

	/// <summary>
	/// measure下的一个节拍
	/// </summary>
	public struct BeatRender{
		/// <summary>
		/// Flags are bytes rather than bool, because bool in a marshaled struct defaults to four
		/// bytes and would break the layout.
		/// </summary>
		public byte isEmpty;
		public int numerator;
		public int denominator;
		public int measureInforIndex;
		public int measureRenderIndex;//measure下的index
		public int beatInMeasureIndex;
		public int beatRenderIndex;
		public byte upStroke;
		public byte downStroke;
		public byte upArpeggio;
		public byte downArpeggio;
		/// <summary>
		/// Points at NoteRender records, and length gives their count.
		/// </summary>
		public IntPtr noteRenderArr;//NoteRender
		public int length;
		public IntPtr chordName;
		public byte baseFret;
		public IntPtr fretArr;
		public IntPtr fingerArr;
		public IntPtr markName;
		public IntPtr rawName;
		public float chordWidth;
		public IntPtr lyrics;
		public float beatTime;
		public float beatOffsetTime;
		public RALVEBEXPoint point;
		public float beatWidth;
		public float beatOffsetWidth;
		public float beatOffsetMeasureWidth;
		public float leftX;
		public float midX;
		public float rightX;
		public float midScaleX;
		public float marginScaleX;
		public IntPtr soundArr;
		public IntPtr pitchArr;
		public IntPtr dynamicArr;
		public int status;
		public int blockStatus;
		public int chordStatus;
		public int zIndex;
		public byte numbered;
		public byte isAsc;
		public byte isDesc;
		/// <summary>
		/// Signed, unlike the surrounding flag bytes, so octave shifts can be negative.
		/// </summary>
		public sbyte octave;
		public byte _isHPS;
		public byte _isTie;
		public byte _isDead;
		public byte isDotted;
		public byte isDoubleDotted;
		public byte duration;
		public byte nTuplet;
		public IntPtr noteRenderLinearArr;
		public byte linearType;
		public sbyte direction;
		public sbyte maxPositionIndex;
		public sbyte minPositionIndex;
		public float startY;
		public float endY;
		public int groupNum;
		public IntPtr text;
	};

	/// <summary>
	/// Point and scale fields give the measure's placement; parseInfor points at a ParseInfor
	/// record.
	/// </summary>
	public struct MeasureRender{
		public int measureInforIndex;
		public int measureRenderIndex;//measure下的index
		public int numerator;
		public int denominator;
		public int tempo;
		public RALVEBEXPoint point;
		public float scaleX;
		public float scaleY;
		public IntPtr alterSplitPointArr;
		public IntPtr borderSplitPointArr;
		public sbyte key;
		public byte triplet;
		public int length;
		public int beatOffsetLength;
		public float measureWidth;
		public float measureOffsetWidth;
		public IntPtr parseInfor;
	};

	/// <summary>
	/// The fields ending in 1 repeat the earlier group, so each note carries two separate sets of
	/// those markers.
	/// </summary>
	public struct NoteRender{
		public byte fret;
		public byte dynamic;
		public byte index;
		public IntPtr fingerArr;
		public byte isTied;
		public byte isLeftHandTapping;
		public byte isHammerOnOrPullOff;
		public byte isPalmMute;
		public byte isDead;
		public byte isStaccato;
		public byte isAccented;
		public byte isHeavyAccented;
		public byte isTremoloPicking;
		/// <summary>
		/// Each of these is a pointer that may refer to a GraceRender or BendRender record.
		/// </summary>
		public IntPtr graceRender;
		public IntPtr bendRender;
		public byte slide;
		public RALVEBEXPoint leftPoint;
		public RALVEBEXPoint midPoint;
		public RALVEBEXPoint rightPoint;
		public int slideStatus;
		public int hammerOnOrPullOffStatus;
		public int xStatus;
		public byte numbered;
		public byte isAsc;
		public byte isDesc;
		public byte isReset;
		public byte isHeavyAsc;
		public byte isHeavyDesc;
		public sbyte octave;
		public byte harmonic;
		public byte numbered1;
		public byte isAsc1;
		public byte isDesc1;
		public byte isReset1;
		public byte isHeavyAsc1;
		public byte isHeavyDesc1;
		public sbyte octave1;
		public sbyte positionIndex;
		public sbyte direction;
	};

	public struct GraceRender{
		public byte fret;
		public byte dynamic;
		public byte transition;
		public byte duration;
		public sbyte positionIndex;
	};

	/// <summary>
	/// Holds arrays with their counts: groupArr with groupLength, blockArr with blockLength, and
	/// length for the duration and draw arrays.
	/// </summary>
	public struct ParseInfor{
		public IntPtr groupArr;
		public int groupLength;
		public IntPtr tupletInfor;
		public IntPtr durationInforArr;
		public IntPtr drawInforArr;
		public int length;
		public IntPtr blockArr;
		public int blockLength;
		public int _refNum;
	};

	/// <summary>
	/// Three parallel arrays that share the single length count.
	/// </summary>
	public struct TupletInfor{
		public IntPtr tupletArr;
		public IntPtr indexArr;
		public IntPtr countArr;
		public int length;
	};

	public struct DurationInfor{
		public int numerator;
		public int denominator;
	};

	public struct DrawInfor{
		public IntPtr statusArr;
		public int direct;
		public int length;
		public int dottedNum;
	};

	public struct NoteProperty{
		public float leftX;
		public float midX;
		public float rightX;
		public float midScaleX;
		public float marginScaleX;
	};

	/// <summary>
	/// Settings passed into ralvebex_parse by pointer, so its layout must match what the native
	/// side reads.
	/// </summary>
	public struct RenderInfor{
		public int baseTempo;
		public float baseWidth;
		public float viewHeight;
		public float viewWidth;
		public float top;
		public float bottom;
		public float detMargin;
		public RALVEBEXSize fingerSize;
		public RALVEBEXSize fingerMarginSize;
		public RALVEBEXSize backgroundSize;
		/// <summary>
		/// The size arrays have no count of their own; rawStrCount and strCount are the only counts
		/// present.
		/// </summary>
		public IntPtr strSizeArr;
		public IntPtr validStrHeightArr;
		public IntPtr rawStrSizeArr;
		public IntPtr rawValidStrHeightArr;
		public int rawStrCount;
		public IntPtr strCountArr;
		public IntPtr indexArrArr;
		public IntPtr strSizeArrArr;
		public IntPtr validStrHeightArrArr;
		public int strCount;
		public RALVEBEXSize borderSplitSize;
		public RALVEBEXSize alterSplitSize;
		public float spaceHeight;
		public float baseNoteWidth;
	};

	/// <summary>
	/// chordRenderIndex and beatRenderIndex tie a chord back to its position in the track's arrays.
	/// </summary>
	public struct ChordRender{
		public IntPtr markName;
		public byte baseFret;
		public IntPtr fretArr;
		public IntPtr fingerArr;
		public int chordRenderIndex;
		public int beatRenderIndex;
		public float chordOffsetWidth;
		public float chordWidth;
	};

	/// <summary>
	/// data is a pointer to native text, placed by the offset and width fields.
	/// </summary>
	public struct LyricsRender{
		public IntPtr data;
		public int lyricsRenderIndex;
		public int beatRenderIndex;
		public float lyricsOffsetWidth;
		public float lyricsWidth;
	};

	/// <summary>
	/// No CharSet is set, so the default marshaling rule fixes how wide this char field is in
	/// native memory.
	/// </summary>
	public struct BendRender{
		public char type;
	};

}
}
