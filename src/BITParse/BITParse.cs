/*
 * Turns lesson JSON into timed events and typed resource payloads, and keeps static caches of
 * score renders built by RALVEBEXParse. ParseEvents resets the render settings and all four
 * caches, reads the resources array and converts each data object by its numeric type, then reads
 * the events array, converting each entry by its event type and summing absolute times. Stave-like
 * resources trigger a score parse that fills the caches under a key made from a name and an index
 * range. A second path, ParseAPIResource with ConvertAPIResourceData, maps a JSON shape with
 * string types and snake_case fields and neither loads scores nor resets the caches. The static
 * getters read the caches by key, and freeAllRalvebex releases the native score pointers, so it
 * belongs after a ParseEvents call and before the next.
 */
using System;
using System.Collections.Generic;
using BITParse;
using BIT;
using SimpleJSON;
using RALVEBEXParse;
using UnityEngine;

namespace BITParse
{
    public class BITParse
    {
        /// <summary>
        /// Layout settings passed to every score parse, rebuilt from the current screen size by
        /// each ParseEvents call.
        /// </summary>
        public static RenderInfor renderInfor;
        /// <summary>
        /// Parsed, possibly sliced, score renders under keys from getMusicScoreRenderKeyname; this
        /// map and the three below share those keys and are all replaced by each ParseEvents call.
        /// </summary>
        public static Dictionary<string, MusicScoreRender> ralvebexMusicScoreRenders;
        /// <summary>
        /// Native handle captured right after the parse of each key, before any slicing;
        /// freeAllRalvebex releases these and then sets this map to null.
        /// </summary>
        public static Dictionary<string, IntPtr> ralvebexMusicScoreRenderPtrs;
        /// <summary>
        /// Head time read from RALVEBEXParse after the parse and optional slice for each key.
        /// </summary>
        public static Dictionary<string, float> ralvebexMusicScoreSlicedHeadTimes;
        /// <summary>
        /// Sliced offset time read from RALVEBEXParse the same way, for each key.
        /// </summary>
        public static Dictionary<string, float> ralvebexMusicScoreSlicedOffsetTimes;
        private static Dictionary<string, int> nameMap;
        /// <summary>
        /// Expects top-level resources and events arrays. Resources are read first, so stave
        /// resources fill the score caches before any event is built. Null or empty input still
        /// resets the caches and returns an empty array with an empty map. Passing false for
        /// parseRALVEBEX converts stave resources without loading their scores.
        /// </summary>
        public static BITEvent[] ParseEvents(string str, out Dictionary<int, BITResource> resources, bool parseRALVEBEX = true)
        {
            // The reset only replaces the maps, so native pointers from an earlier call stay
            // allocated unless freeAllRalvebex ran before this; keys stored by the earlier call
            // stop resolving.
            initRenderInfor();
            BITEvent[] events = new BITEvent[]{ };
            resources = new Dictionary<int, BITResource>();
            if (string.IsNullOrEmpty(str))
            {
                return events;
            }
            int absoluteTime = 0;
            JSONNode root = JSON.Parse(str);
            int resourceCount = 0;
            // AsArray yields null when the node is not an array, and the count then stays zero so
            // no resources are read.
            JSONArray resArr = root["resources"].AsArray;
            if (resArr != null)
            {
                resourceCount = resArr.Count;
            }
            for (int i = 0; i < resourceCount; i++)
            {
                BITResource res = new BITResource();
                res.id = resArr[i]["id"];
                res.name = resArr[i]["name"];
                res.type = (ResourceType)resArr[i]["type"].AsInt;
                // The data object is converted by the numeric type, and for stave types this can
                // also parse and cache a score.
                res.data = ConvertResourceData(res.type, resArr[i]["data"].AsObject, parseRALVEBEX);

                // Indexer assignment, so when two resources share an id the later one replaces the
                // earlier.
                resources[res.id] = res;
            }
            int eventCnt = 0;
            JSONArray bitArr = root["events"].AsArray;
            if (bitArr != null)
            {
                eventCnt = bitArr.Count;
            }
            events = new BITEvent[eventCnt];
            for (int i = 0; i < eventCnt; i++)
            {
                // Each time value is the gap from the previous event, so the running sum gives
                // absolute times: times 100, 50 and 200 give 100, 150 and 350.
                absoluteTime += bitArr[i]["time"].AsInt;

                BITEvent evt = new BITEvent();
                // The gap itself stays in time; only absoluteTime carries the sum.
                evt.time = bitArr[i]["time"].AsInt;
                evt.type = (BITEventType)bitArr[i]["type"].AsInt;
                evt.resourceId = bitArr[i]["resourceId"].AsInt;
                // evt.type must already be set because ConvertEvent switches on it; obj is null
                // when the type has no case there.
                evt.obj = ConvertEvent(evt, bitArr[i].AsObject);
                evt.debug = bitArr[i]["debug"];

                evt.absoluteTime = absoluteTime;

                events[i] = evt;
            }
            return events;
        }
        /// <summary>
        /// Builds the subclass object for the event's type, copying time, type and resource id from
        /// the already filled base event and reading the remaining fields from the same JSON node.
        /// A type with no case returns null. Scroll and Drag share one move-point format, and each
        /// kind of children list goes through its own array converter.
        /// </summary>
        private static object ConvertEvent(BITEvent bitEvent, JSONObject eventNode)
        {
            object outObj = null;
            switch (bitEvent.type)
            {
                case BITEventType.BITEventType_Show:
                    {
                        BITEvent_Show ev = new BITEvent_Show();
                        ev.time = bitEvent.time;
                        ev.type = bitEvent.type;
                        ev.resourceId = bitEvent.resourceId;
                        ev.trackIndex = eventNode["trackIndex"].AsInt;
                        ev.ledData = JSONUtil.ConvertIntArr(eventNode["ledData"].AsArray);
                        ev.x = eventNode["x"].AsFloat;
                        ev.y = eventNode["y"].AsFloat;
                        outObj = ev;
                    }
                    break;
                case BITEventType.BITEventType_Hidden:
                    {
                        BITEvent_Hidden ev = new BITEvent_Hidden();
                        ev.time = bitEvent.time;
                        ev.type = bitEvent.type;
                        ev.resourceId = bitEvent.resourceId;
                        outObj = ev;
                    }
                    break;
                case BITEventType.BITEventType_Play:
                    {
                        BITEvent_Play ev = new BITEvent_Play();
                        ev.time = bitEvent.time;
                        ev.type = bitEvent.type;
                        ev.resourceId = bitEvent.resourceId;
                        ev.speed = eventNode["speed"].AsFloat;
                        ev.mode = (BITPlayMode)(eventNode["mode"].AsInt);
                        ev.x = eventNode["x"].AsFloat;
                        ev.countdown = eventNode["countdown"].AsInt;
                        outObj = ev;
                    }
                    break;
                case BITEventType.BITEventType_Pause:
                    {
                        BITEvent_Pause ev = new BITEvent_Pause();
                        ev.time = bitEvent.time;
                        ev.type = bitEvent.type;
                        ev.resourceId = bitEvent.resourceId;
                        ev.x = eventNode["x"].AsFloat;
                        outObj = ev;
                    }
                    break;
                case BITEventType.BITEventType_Scroll:
                    {
                        BITEvent_Scroll ev = new BITEvent_Scroll();
                        ev.time = bitEvent.time;
                        ev.type = bitEvent.type;
                        ev.resourceId = bitEvent.resourceId;
                        ev.children = ConvertMoveDataArr(eventNode["children"].AsArray);
                        outObj = ev;
                    }
                    break;
                case BITEventType.BITEventType_Drag:
                    {
                        BITEvent_Drag ev = new BITEvent_Drag();
                        ev.time = bitEvent.time;
                        ev.type = bitEvent.type;
                        ev.resourceId = bitEvent.resourceId;
                        ev.children = ConvertMoveDataArr(eventNode["children"].AsArray);
                        outObj = ev;
                    }
                    break;
                case BITEventType.BITEventType_SetIndex:
                    {
                        BITEvent_SetIndex ev = new BITEvent_SetIndex();
                        ev.time = bitEvent.time;
                        ev.type = bitEvent.type;
                        ev.resourceId = bitEvent.resourceId;
                        ev.index = eventNode["index"].AsInt;
                        ev.beatIndex = eventNode["beatIndex"].AsInt;
                        outObj = ev;
                    }
                    break;
                case BITEventType.BITEventType_TunerData:
                    {
                        BITEvent_TunerData ev = new BITEvent_TunerData();
                        ev.time = bitEvent.time;
                        ev.type = bitEvent.type;
                        ev.resourceId = bitEvent.resourceId;
                        ev.children = ConvertTunerDataArr(eventNode["children"].AsArray);
                        outObj = ev;
                    }
                    break;
                case BITEventType.BITEventType_ChordData:
                    {
                        BITEvent_ChordData ev = new BITEvent_ChordData();
                        ev.time = bitEvent.time;
                        ev.type = bitEvent.type;
                        ev.resourceId = bitEvent.resourceId;
                        ev.children = ConvertChordDataArr(eventNode["children"].AsArray);
                        outObj = ev;
                    }
                    break;
                case BITEventType.BITEventType_StaveData:
                    {
                        BITEvent_StaveData ev = new BITEvent_StaveData();
                        ev.time = bitEvent.time;
                        ev.type = bitEvent.type;
                        ev.resourceId = bitEvent.resourceId;
                        ev.children = ConvertStaveDataArr(eventNode["children"].AsArray);
                        outObj = ev;
                    }
                    break;
                case BITEventType.BITEventType_Recognize:
                    {
                        BITEvent_SetRecognize ev = new BITEvent_SetRecognize();
                        ev.time = bitEvent.time;
                        ev.type = bitEvent.type;
                        ev.resourceId = bitEvent.resourceId;
                        ev.isTurn = eventNode["isTurn"].AsInt;
                        outObj = ev;
                    }
                    break;
                case BITEventType.BITEventType_BranchTimeline:
                    {
                        BITEvent_BranchTimeline ev = new BITEvent_BranchTimeline();
                        ev.time = bitEvent.time;
                        ev.type = bitEvent.type;
                        ev.resourceId = bitEvent.resourceId;
                        // subType is read as another event type code, and ruleArr as a plain int
                        // list.
                        ev.subType = (BITEventType)eventNode["subType"].AsInt;
                        ev.limitTime = eventNode["limitTime"].AsInt;
                        ev.ruleArr = JSONUtil.ConvertIntArr(eventNode["ruleArr"].AsArray);
                        outObj = ev;
                    }
                    break;
            }
            return outObj;
        }
        /// <summary>
        /// Copies each child's time and position into a new array of the same length and order;
        /// unlike the top-level arrays in ParseEvents there is no null check on jsonArray.
        /// </summary>
        private static BITEventData_Move[] ConvertMoveDataArr(JSONArray jsonArray)
        {
            int count = jsonArray.Count;
            BITEventData_Move[] arr = new BITEventData_Move[count];
            for (int i = 0; i < count; i++)
            {
                BITEventData_Move data = new BITEventData_Move();
                data.time = jsonArray[i]["time"].AsInt;
                data.x = jsonArray[i]["x"].AsFloat;
                data.y = jsonArray[i]["y"].AsFloat;
                arr[i] = data;
            }
            return arr;
        }
        /// <summary>
        /// Reads each child's time and fre pair, keeping the JSON order and length.
        /// </summary>
        private static BITEventData_TunerData[] ConvertTunerDataArr(JSONArray jsonArray)
        {
            int count = jsonArray.Count;
            BITEventData_TunerData[] arr = new BITEventData_TunerData[count];
            for (int i = 0; i < count; i++)
            {
                BITEventData_TunerData data = new BITEventData_TunerData();
                data.time = jsonArray[i]["time"].AsInt;
                data.fre = jsonArray[i]["fre"].AsFloat;
                arr[i] = data;
            }
            return arr;
        }
        /// <summary>
        /// Each child's status is an int list converted by JSONUtil.
        /// </summary>
        private static BITEventData_ChordData[] ConvertChordDataArr(JSONArray jsonArray)
        {
            int count = jsonArray.Count;
            BITEventData_ChordData[] arr = new BITEventData_ChordData[count];
            for (int i = 0; i < count; i++)
            {
                BITEventData_ChordData data = new BITEventData_ChordData();
                data.time = jsonArray[i]["time"].AsInt;
                data.status = JSONUtil.ConvertIntArr(jsonArray[i]["status"].AsArray);
                arr[i] = data;
            }
            return arr;
        }
        /// <summary>
        /// Shared by StaveData events and by video stave resources, which carry the same child
        /// format.
        /// </summary>
        private static BITEventData_StaveData[] ConvertStaveDataArr(JSONArray jsonArray)
        {
            int count = jsonArray.Count;
            BITEventData_StaveData[] arr = new BITEventData_StaveData[count];
            for (int i = 0; i < count; i++)
            {
                BITEventData_StaveData data = new BITEventData_StaveData();
                data.time = jsonArray[i]["time"].AsInt;
                data.beatIndex = jsonArray[i]["beatIndex"].AsInt;
                data.status = jsonArray[i]["status"].AsInt;
                data.totalScore = jsonArray[i]["totalScore"].AsInt;
                arr[i] = data;
            }
            return arr;
        }
        /// <summary>
        /// Maps the numeric resource type to a payload class. Text, image, audio, video and quiz
        /// all become a SampleData holding only url. Stave and the video stave types also load the
        /// named score into the caches when parseRALVEBEX is true. A type with no case, or an Ex
        /// resource without an extendInfoArr array, returns null.
        /// </summary>
        private static object ConvertResourceData(ResourceType type, JSONObject jsonObject, bool parseRALVEBEX = true)
        {
            object outObj = null;
            string str = jsonObject.ToString();
            switch (type)
            {
                case ResourceType.ResourceType_Text:
                case ResourceType.ResourceType_Image:
                case ResourceType.ResourceType_Audio:
                case ResourceType.ResourceType_Video:
                case ResourceType.ResourceType_Quiz:
                    {
                        string url = jsonObject["url"];
                        SampleData data = new SampleData();
                        data.url = url;
                        outObj = data;
                    }
                    break;
                case ResourceType.ResourceType_BlueTooth:
                    {
                        int ins_type = jsonObject["ins_type"].AsInt;
                        BLEData data = new BLEData();
                        data.ins_type = ins_type;
                        data.ble_arr = JSONUtil.ConvertIntArr(jsonObject["ble_arr"].AsArray);
                        outObj = data;
                    }
                    break;
                case ResourceType.ResourceType_TipsText:
                    {
                        TipsTextData data = new TipsTextData();
                        data.tips_text = jsonObject["tips_text"];
                        data.tips_color = jsonObject["tips_color"];
                        data.tips_bg_color = jsonObject["tips_bg_color"];
                        data.tips_width = jsonObject["tips_width"].AsInt;
                        data.tips_hight = jsonObject["tips_hight"].AsInt;
                        data.tips_size = jsonObject["tips_size"].AsInt;
                        data.tips_posx = jsonObject["tips_posx"].AsFloat;
                        data.tips_posy = jsonObject["tips_posy"].AsFloat;
                        outObj = data;
                    }
                    break;
                case ResourceType.ResourceType_Metronome:
                    {
                        MetronomeData data = new MetronomeData();
                        data.tone = jsonObject["tone"].AsInt;
                        data.tempo = jsonObject["tempo"].AsInt;
                        data.numerator = jsonObject["numerator"].AsInt;
                        data.denominator = jsonObject["denominator"].AsInt;
                        outObj = data;
                    }
                    break;
                case ResourceType.ResourceType_Chord:
                    {
                        ChordGroupData data = new ChordGroupData();
                        data.type = jsonObject["type"].AsInt;
                        // stringNum and capo are narrowed to byte, so a value above 255 does not
                        // survive the cast, for example 260 becomes 4.
                        data.stringNum = (byte)jsonObject["stringNum"].AsInt;
                        data.tunerInfo = ConvertTunerInfo(jsonObject["tunerInfo"]);
                        data.capo = (byte)jsonObject["capo"].AsInt;
                        data.chordInforArr = ConvertChordInforArr(jsonObject["chordInforArr"].AsArray);

                        outObj = data;
                    }
                    break;
                case ResourceType.ResourceType_Tuner:
                    {
                        TunerData data = new TunerData();
                        data.guideType = jsonObject["guideType"].AsInt;
                        data.type = jsonObject["type"].AsInt;
                        data.stringNum = (byte)jsonObject["stringNum"].AsInt;
                        data.tunerInfo = ConvertTunerInfo(jsonObject["tunerInfo"]);
                        data.voiceArr = JSONUtil.ConvertStringArr(jsonObject["voiceArr"].AsArray);

                        // Any guideType other than 1 leaves videoArr, durArr and offArr unset.
                        if (data.guideType == 1)
                        {//示范弹唱模式
                            data.videoArr = JSONUtil.ConvertStringArr(jsonObject["videoArr"].AsArray);
                            data.durArr = JSONUtil.ConvertIntArrArr(jsonObject["durArr"].AsArray);
                            data.offArr = JSONUtil.ConvertIntArrArr(jsonObject["offArr"].AsArray);
                        }
                        
                        outObj = data;
                    }
                    break;
                case ResourceType.ResourceType_Stave:
                    {
                        StaveData data = new StaveData();
                        data.ralvebexName = jsonObject["ralvebexName"];
                        data.original_url = jsonObject["original_url"];
                        data.accompaniment_url = jsonObject["accompaniment_url"];
                        data.startIndex = jsonObject["startIndex"].AsInt;
                        data.endIndex = jsonObject["endIndex"].AsInt;
                        outObj = data;
                        // The cache key comes from the last path part of ralvebexName plus
                        // startIndex and endIndex, and readers of the getters must build the same
                        // key.
                        if (parseRALVEBEX)
                        {
                            parseAndSaveMusicScoreRender(data.ralvebexName, data.startIndex, data.endIndex);
                        }

                    }
                    break;
                case ResourceType.ResourceType_VideoStaveInternal:
                case ResourceType.ResourceType_VideoStaveExternal:
                case ResourceType.ResourceType_AIGamePractice:
                    {
                        VideoStaveData data = new VideoStaveData();
                        data.ralvebexName = jsonObject["ralvebexName"];
                        data.original_url = jsonObject["original_url"];
                        data.accompaniment_url = jsonObject["accompaniment_url"];
                        data.startIndex = jsonObject["startIndex"].AsInt;
                        data.endIndex = jsonObject["endIndex"].AsInt;
                        // offsetTime and videoUrl are the only fields beyond StaveData's, and
                        // children use the same format as StaveData events.
                        data.offsetTime = jsonObject["offsetTime"].AsInt;
                        data.videoUrl = jsonObject["videoUrl"];
                        data.children = ConvertStaveDataArr(jsonObject["children"].AsArray);
                        outObj = data;
                        if (parseRALVEBEX)
                        {
                            parseAndSaveMusicScoreRender(data.ralvebexName, data.startIndex, data.endIndex);
                        }
                    }
                    break;
                case ResourceType.ResourceType_Ex:
                    {
                        JSONArray infoArr = jsonObject["extendInfoArr"].AsArray;

                        // Without the array no ExpandData is made and the resource's data stays
                        // null.
                        if (infoArr != null)
                        {
                            ExpandData data = new ExpandData();
                            int count = infoArr.Count;
                            data.extendInfoArr = new ExpandInfo[count];
                            for (int i = 0; i < count; i++)
                            {
                                data.extendInfoArr[i] = new ExpandInfo();
                                data.extendInfoArr[i].infoType = infoArr[i]["infoType"].AsInt;
                                data.extendInfoArr[i].duration = infoArr[i]["duration"].AsInt;
                                data.extendInfoArr[i].title = infoArr[i]["title"];
                                data.extendInfoArr[i].coverUrl = infoArr[i]["coverUrl"];
                                data.extendInfoArr[i].content = infoArr[i]["content"];
                            }
                            outObj = data;
                        }
                    }
                    break;
            }
            return outObj;
        }
        /// <summary>
        /// Converts an API resource list into an array in input order plus a map by id. Unlike
        /// ParseEvents, the first resource with a given id stays in the map, and later duplicates
        /// appear only in the array. A null array gives an empty array and an empty map.
        /// </summary>
        public static BITResource[] ParseAPIResource(JSONArray arr, out Dictionary<int, BITResource> resources)
        {
            int arrCount = 0;
            resources = new Dictionary<int, BITResource>();
            BITResource[] bitResource = new BITResource[] { };
            if (arr != null)
            {
                arrCount = arr.Count;
                bitResource = new BITResource[arrCount];
            }
            for (int i = 0; i < arrCount; i++)
            {
                JSONObject obj = arr[i].AsObject;
                BITResource res = new BITResource();
                res.id = obj["id"].AsInt;
                res.name = obj["name"];
                // The type is filled through the out parameter from the string type, and lessonId
                // is passed as null.
                res.data = ConvertAPIResourceData(obj, null, out res.type);
                bitResource[i] = res;
                if (!resources.ContainsKey(res.id))
                {
                    resources[res.id] = res;
                }
            }
            return bitResource;
        }
        /// <summary>
        /// Overload for callers that need only the payload; the resolved type is discarded.
        /// </summary>
        public static object ConvertAPIResourceData(JSONObject jsonObject, string lessonId)
        {
            BIT.ResourceType resType;
            return ConvertAPIResourceData(jsonObject, lessonId, out resType);
        }
        /// <summary>
        /// Maps a resource whose type is a string and whose fields mostly use snake_case names to
        /// the same payload classes ConvertResourceData builds, reporting the matching ResourceType
        /// through resType. An unknown type string gives ResourceType_Null and null data.
        /// </summary>
        public static object ConvertAPIResourceData(JSONObject jsonObject, string lessonId, out BIT.ResourceType resType)
        {
            object outObj = null;
            string jType = jsonObject["type"];
            switch (jType)
            {
                case "score":
                    {
                        // Both indices are 0, so if this score is later loaded through
                        // parseAndSaveMusicScoreRender the whole score is kept, since slicing
                        // needs both above zero.
                        resType = ResourceType.ResourceType_Stave;
                        StaveData data = new StaveData();
                        data.ralvebexName = jsonObject["url"];
                        data.original_url = jsonObject["original_url"];
                        data.accompaniment_url = jsonObject["accompaniment_url"];
                        data.startIndex = 0;
                        data.endIndex = 0;
                        outObj = data;
                    }
                    break;
                case "demo":
                    {
                        string urlStr = jsonObject["url"];
                        int showType = jsonObject["show_type"].AsInt;
                        // show_type 0 selects the external video stave type; any other value
                        // selects AI game practice.
                        if (showType == 0)
                        {
                            resType = ResourceType.ResourceType_VideoStaveExternal;
                        }
                        else
                        {
                            resType = ResourceType.ResourceType_AIGamePractice;
                        }

                        VideoStaveData data = new VideoStaveData();

                        // The score fields sit in a nested score object, while the top-level url
                        // is the video.
                        data.ralvebexName = jsonObject["score"]["url"];
                        data.original_url = jsonObject["score"]["original_url"];
                        data.accompaniment_url = jsonObject["score"]["accompaniment_url"];

                        data.startIndex = 0;
                        data.endIndex = 0;
                        data.offsetTime = jsonObject["offset_time"].AsInt;
                        data.videoUrl = jsonObject["url"];
                        // This format carries no children, so children is null rather than an
                        // empty array.
                        data.children = null;
                        outObj = data;
                    }
                    break;
                case "image":
                    {
                        resType = ResourceType.ResourceType_Image;
                        string urlStr = jsonObject["url"];
                        SampleData data = new SampleData();
                        data.url = urlStr;
                        outObj = data;
                    }
                    break;
                case "blueteeth":
                    {
                        resType = ResourceType.ResourceType_BlueTooth;
                        BLEData data = new BLEData();
                        int ins_type = jsonObject["ins_type"].AsInt;
                        data.ins_type = ins_type;
                        data.ble_arr = JSONUtil.ConvertIntArr(jsonObject["ble_arr"].AsArray);
                        outObj = data;
                    }
                    break;
                case "metronome":
                    {
                        resType = ResourceType.ResourceType_Metronome;
                        MetronomeData data = new MetronomeData();
                        data.tone = jsonObject["tone"].AsInt;
                        // Same MetronomeData as the numeric path, but tempo and the time signature
                        // come from beat_speed, beat_numerator and beat_denominator.
                        data.tempo = jsonObject["beat_speed"].AsInt;
                        data.numerator = jsonObject["beat_numerator"].AsInt;
                        data.denominator = jsonObject["beat_denominator"].AsInt;
                        outObj = data;
                    }
                    break;
                case "tipstext":
                    {
                        TipsTextData data = new TipsTextData();
                        resType = ResourceType.ResourceType_TipsText;
                        data.tips_text = jsonObject["tips_text"];
                        data.tips_color = jsonObject["tips_color"];
                        data.tips_bg_color = jsonObject["tips_bg_color"];
                        data.tips_width = jsonObject["tips_width"].AsInt;
                        data.tips_hight = jsonObject["tips_hight"].AsInt;
                        data.tips_size = jsonObject["tips_size"].AsInt;
                        data.tips_posx = jsonObject["tips_posx"].AsFloat;
                        data.tips_posy = jsonObject["tips_posy"].AsFloat;
                        outObj = data;
                    }
                    break;
                case "chord_group":
                    {
                        resType = ResourceType.ResourceType_Chord;
                        string type = jsonObject["instrument_type"];
                        ChordGroupData data = new ChordGroupData();
                        // Any instrument_type other than ukulele, including a missing one, gives
                        // type 0 with six strings; ukulele gives type 1 with four.
                        data.type = type == "ukulele" ? 1 : 0;
                        data.stringNum = (byte)(data.type == 1 ? 4 : 6);
                        data.tunerInfo = ConvertTunerInfo(jsonObject["tuning_method"]);
                        // Unlike the numeric path, capo is assigned without a byte cast, and
                        // addKey is set from tuning_to.
                        data.capo = jsonObject["tuning_fret"].AsInt;
                        data.addKey = jsonObject["tuning_to"].AsInt;
                        data.chordInforArr = ConvertAPIChordInforArr(jsonObject["chords"].AsArray);

                        outObj = data;
                    }
                    break;
                case "tuner":
                    {
                        TunerData data = new TunerData();
                        string type = jsonObject["instrument_type"];
                        resType = ResourceType.ResourceType_Tuner;
                        data.guideType = jsonObject["guide_type"].AsInt;
                        data.type = type == "ukulele" ? 1 : 0;
                        data.stringNum = (byte)(data.type == 1 ? 4 : 6);
                        data.tunerInfo = ConvertTunerInfo(jsonObject["tuning_method"]);
                        data.voiceArr = JSONUtil.ConvertStringArr(jsonObject["voices"].AsArray);

                        if (data.guideType == 1)
                        {//示范弹唱模式
                            data.videoArr = JSONUtil.ConvertStringArr(jsonObject["video_arr"].AsArray);
                            data.durArr = JSONUtil.ConvertIntArrArr(jsonObject["dur_arr"].AsArray);
                            data.offArr = JSONUtil.ConvertIntArrArr(jsonObject["off_arr"].AsArray);
                        }

                        outObj = data;
                    }
                    break;
                case "video":
                    {
                        resType = ResourceType.ResourceType_Video;
                        string urlStr = jsonObject["url"];
                        SampleData data = new SampleData();
                        data.url = urlStr;
                        outObj = data;
                    }
                    break;
                case "choice_group":
                    {
                        resType = ResourceType.ResourceType_Quiz;
                        // The whole quiz object is written back to JSON text and stored in url, so
                        // this SampleData holds JSON rather than an address.
                        string str = jsonObject.ToString();
                        SampleData data = new SampleData();
                        data.url = str;
                        outObj = data;
                    }
                    break;
                case "expand_info":
                    {
                        resType = ResourceType.ResourceType_Ex;
                        // The array key is extend_info_arr here, but each element still uses the
                        // camelCase field names of the numeric path.
                        JSONArray infoArr = jsonObject["extend_info_arr"].AsArray;
                        if (infoArr != null)
                        {
                            ExpandData data = new ExpandData();
                            int count = infoArr.Count;
                            data.extendInfoArr = new ExpandInfo[count];
                            for (int i = 0; i < count; i++)
                            {
                                data.extendInfoArr[i] = new ExpandInfo();
                                data.extendInfoArr[i].infoType = infoArr[i]["infoType"].AsInt;
                                data.extendInfoArr[i].duration = infoArr[i]["duration"].AsInt;
                                data.extendInfoArr[i].title = infoArr[i]["title"];
                                data.extendInfoArr[i].coverUrl = infoArr[i]["coverUrl"];
                                data.extendInfoArr[i].content = infoArr[i]["content"];
                            }
                            outObj = data;
                        }
                    }
                    break;
                default:
                    {
                        resType = ResourceType.ResourceType_Null;
                    }
                    break;
            }

            return outObj;
        }
        /// <summary>
        /// Reads chord shapes for the numeric path; baseFret is narrowed to byte, and the fret and
        /// finger lists become signed bytes through JSONUtil.
        /// </summary>
        private static ChordInfor[] ConvertChordInforArr(JSONArray jsonArray)
        {
            int count = jsonArray.Count;
            ChordInfor[] arr = new ChordInfor[count];
            for (int i = 0; i < count; i++)
            {
                ChordInfor data = new ChordInfor();
                data.name = jsonArray[i]["name"];
                data.baseFret = (byte)jsonArray[i]["baseFret"].AsInt;
                data.fretArr = JSONUtil.ConvertSByteArr(jsonArray[i]["fretArr"].AsArray);
                data.fingerArr = JSONUtil.ConvertSByteArr(jsonArray[i]["fingerArr"].AsArray);
                arr[i] = data;
            }
            return arr;
        }
        /// <summary>
        /// Same shape as ConvertChordInforArr but with the API names base_fret, frets and fingers.
        /// </summary>
        private static ChordInfor[] ConvertAPIChordInforArr(JSONArray jsonArray)
        {
            int count = jsonArray.Count;
            ChordInfor[] arr = new ChordInfor[count];
            for (int i = 0; i < count; i++)
            {
                ChordInfor data = new ChordInfor();
                data.name = jsonArray[i]["name"];
                data.baseFret = (byte)jsonArray[i]["base_fret"].AsInt;
                data.fretArr = JSONUtil.ConvertSByteArr(jsonArray[i]["frets"].AsArray);
                data.fingerArr = JSONUtil.ConvertSByteArr(jsonArray[i]["fingers"].AsArray);
                arr[i] = data;
            }
            return arr;
        }
        /// <summary>
        /// A missing or JSON null node yields an empty TunerInfo instead of null.
        /// </summary>
        private static TunerInfo ConvertTunerInfo(JSONNode jsonNode)
        {
            if (jsonNode == null || jsonNode.IsNull)
            {
                return new TunerInfo();
            }
            TunerInfo tuner = new TunerInfo();
            tuner.name = jsonNode["name"];
            tuner.keys = JSONUtil.ConvertStringArr(jsonNode["keys"].AsArray);
            tuner.values = JSONUtil.ConvertIntArr(jsonNode["values"].AsArray);
            return tuner;
        }

        /// <summary>
        /// Loads one score through RALVEBEXParse and stores the render, native pointer, head time
        /// and sliced offset under one key. Because the key uses only the last path part of
        /// ralvebexName, two resources whose names end the same and share the indices reuse one
        /// entry and the second parse is skipped. Needs initRenderInfor to have created the maps
        /// first.
        /// </summary>
        private static void parseAndSaveMusicScoreRender(string ralvebexName, int startIndex, int endIndex)
        {
            // An empty name is only logged; execution continues into the key lookup and parse.
            if (string.IsNullOrEmpty(ralvebexName))
            {
                Debug.LogError("RALVEBEXName is NULLOrEmpty_____________________________");
            }
            string lastPath = UtilTools.getLastPath(ralvebexName);
            // For example, a last path part of song with indices 3 and 8 gives the key song-3-8.
            string mgKeyName = getMusicScoreRenderKeyname(lastPath, startIndex, endIndex);
            if (ralvebexMusicScoreRenders.ContainsKey(mgKeyName))
            {
                return;
            }
            // The cache check above uses the name as given, while the parse below uses the name
            // turned into a local path for the current lesson.
            ralvebexName = Util.URLtoLessonPath(ralvebexName, Singleton<LessonData>.Instance.getCurrentLessonId(), false);
            MusicScoreRender scoreRender;
            string path = UtilTools.findRalvebexPath(ralvebexName);
            int tar = 1;
            int finger = 0;
            int equalTemperament = 0;
            scoreRender = RALVEBEXParse.RALVEBEXParse.parse(path, tar, renderInfor, finger, equalTemperament);
            // Read before the optional slice, so the stored pointer is whatever the parse step
            // reported.
            IntPtr scorePtr = RALVEBEXParse.RALVEBEXParse.currentMSRenderPtr();
            // Slicing happens only when both indices are positive; a 0 in either keeps the whole
            // render.
            if ((startIndex > 0) && (endIndex > 0))
            {
                scoreRender = RALVEBEXParse.RALVEBEXParse.sliceMusicScoreRender(scoreRender, tar, startIndex, endIndex);
            }
            ralvebexMusicScoreRenders[mgKeyName] = scoreRender;
            ralvebexMusicScoreRenderPtrs[mgKeyName] = scorePtr;
            // headTime and slicedOffsetTime are static values on RALVEBEXParse, so these reads
            // must stay after the parse and slice calls.
            ralvebexMusicScoreSlicedHeadTimes[mgKeyName] = RALVEBEXParse.RALVEBEXParse.headTime;
            ralvebexMusicScoreSlicedOffsetTimes[mgKeyName] = RALVEBEXParse.RALVEBEXParse.slicedOffsetTime;
        }
        /// <summary>
        /// Rebuilds layout settings from the current screen and replaces all four cache maps with
        /// empty ones. On a 1080 by 1920 screen baseNoteWidth is about 48.6 and viewHeight is 768;
        /// spaceHeight is always 32.
        /// </summary>
        private static void initRenderInfor()
        {
            renderInfor = new RenderInfor();
            renderInfor.baseNoteWidth = (Screen.width / 22.2f);
            renderInfor.spaceHeight = 32;
            renderInfor.viewWidth = Screen.width;
            renderInfor.viewHeight = Screen.height * 2 / 5f;
            ralvebexMusicScoreRenders = new Dictionary<string, MusicScoreRender>();
            ralvebexMusicScoreRenderPtrs = new Dictionary<string, IntPtr>();
            ralvebexMusicScoreSlicedHeadTimes = new Dictionary<string, float>();
            ralvebexMusicScoreSlicedOffsetTimes = new Dictionary<string, float>();
        }
        /// <summary>
        /// Joins the parts with hyphens, so a, 2 and 5 give a-2-5; callers must pass the same last
        /// path part used when storing, or the lookup misses.
        /// </summary>
        public static string getMusicScoreRenderKeyname(string ralvebexName, int startIndex, int endIndex)
        {
            return ralvebexName + "-" + startIndex + "-" + endIndex;
        }
        /// <summary>
        /// Returns false before the first ParseEvents call, while the map is still null, instead of
        /// throwing.
        /// </summary>
        public static bool hasMusicScoreRender(string keyName)
        {
            if (ralvebexMusicScoreRenders == null)
            {
                return false;
            }
            else
            {
                return ralvebexMusicScoreRenders.ContainsKey(keyName);
            }
        }
        /// <summary>
        /// No guard here: a missing key throws, so check hasMusicScoreRender first.
        /// </summary>
        public static MusicScoreRender getMusicScoreRender(string keyName)
        {
            return ralvebexMusicScoreRenders[keyName];
        }
        /// <summary>
        /// The pointer map is null after freeAllRalvebex until the next ParseEvents call, so this
        /// throws in that window as well as for a missing key.
        /// </summary>
        public static IntPtr getMusicScoreRenderPtr(string keyName)
        {
            return ralvebexMusicScoreRenderPtrs[keyName];
        }
        /// <summary>
        /// Like the other getters, a missing key throws.
        /// </summary>
        public static float getMusicScoreSlicedHeadTime(string keyName)
        {
            return ralvebexMusicScoreSlicedHeadTimes[keyName];
        }
        public static float getMusicScoreSlicedOffsetTime(string keyName)
        {
            return ralvebexMusicScoreSlicedOffsetTimes[keyName];
        }

        /// <summary>
        /// Releases each stored native pointer that is not zero, then sets the pointer map to null
        /// while the render and time maps stay as they are. A second call before the next
        /// ParseEvents would iterate a null map and throw.
        /// </summary>
        public static void freeAllRalvebex()
        {
            foreach (var item in ralvebexMusicScoreRenderPtrs)
            {
                Debug.Log("freeAllRalvebex ralvebex_free " + item.Key);

                if (item.Value != IntPtr.Zero)
                {
                    RALVEBEXParse.RALVEBEXParse.ralvebex_free(item.Value);
                }

            }
            ralvebexMusicScoreRenderPtrs = null;
        }

    }
}
