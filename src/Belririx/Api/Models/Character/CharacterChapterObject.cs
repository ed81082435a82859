/*
 * Wraps a serializable record holding a character id, a chapter id and a love2heart count. Each
 * read turns the two ids into master-data objects through tagged lookups, and each write stores
 * only the assigned object's id. Instances share their record with callers: FromJson keeps the
 * record passed in and ToJson returns it, so edits made through either path are seen by both.
 */
using LitJson;
using Belririx.Masterdata.Character;
using Belririx.Masterdata.Scenario;

namespace Belririx.Api.Models.Character
{
    public class CharacterChapterJson
    {
        public int character;
        public int chapter;
        public int love2heart;
    }

    public class CharacterChapterObject
    {
        CharacterChapterJson json;
        private CharacterChapterObject() { }

        public CharacterChapterObject(Belririx.Masterdata.Character.Character character, Belririx.Masterdata.Scenario.Chapter chapter, int love2heart)
        {
            this.json = new CharacterChapterJson();
            this.json.character = character.Id.Get();
            this.json.chapter = chapter.Id.Get();
            this.json.love2heart = love2heart;
        }

        public Belririx.Masterdata.Character.Character Character
        {
            get { return Belririx.Masterdata.Character.Character.Get(global::Util.TaggedInt32<CharacterTag>.Make(json.character)); }
            set { json.character = value.Id.Get(); }
        }

        public Belririx.Masterdata.Scenario.Chapter Chapter
        {
            get { return Belririx.Masterdata.Scenario.Chapter.Get(global::Util.TaggedInt32<ChapterTag>.Make(json.chapter)); }
            set { json.chapter = value.Id.Get(); }
        }

        public int Love2heart
        {
            get { return json.love2heart; }
            set { json.love2heart = value; }
        }

        /// <summary>
        /// The record is stored as given with no check, so a null record fails only when a property
        /// is first read.
        /// </summary>
        public static CharacterChapterObject FromJson(CharacterChapterJson json)
        {
            var obj = new CharacterChapterObject();
            obj.json = json;
            return obj;
        }

        public CharacterChapterJson ToJson()
        {
            return this.json;
        }

        public override string ToString()
        {
            return JsonMapper.ToJson(this.json);
        }

        public CharacterChapterObject Clone()
        {
            // Serialising to text and parsing back gives a record that shares nothing with this
            // instance, unlike FromJson(ToJson()), which would share it.
            return CharacterChapterObject.FromJson(JsonMapper.ToObject<CharacterChapterJson>(JsonMapper.ToJson(this.json)));
        }
    }
}
