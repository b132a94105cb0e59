/*
 * Common part of the output formats: the name shown on the codec page and the id its settings are
 * stored under.
 */
using MusicStudio.Interfaces;

namespace MusicStudio.Codecs
{
    public class CodecBase : ICodec
    {
        public CodecBase(string name, string id)
        {
            Name = name;
            ID = id;
        }

        public string ID { get; }
        public string Name { get; }
    }
}
