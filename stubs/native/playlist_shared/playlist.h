// Stand-in for the maker's native playlist_shared.dll: its playlist and item objects and the file formats.
#pragma once

#include "peru.h"

#include <optional>

namespace playlist {

enum Caps { Caps_Title_Offset_Duration = 0, Caps_Album = 1, Caps_Artist = 2, Caps_All = 3 };

// One entry: URI text (file:///… when read from a file), times in seconds.
class Item : public peru::Object {
public:
    std::string uri, title, album, artist;
    double offset = 0, duration = 0;
};

class Playlist : public peru::Object {
public:
    explicit Playlist(int caps) : caps(caps) {}
    ~Playlist() override { for (Item* i : items) i->release(); }
    Item* add() { items.push_back(new Item()); return items.back(); }
    std::vector<Item*> items;  // one reference each
    std::optional<std::string> album, albumArtist;
    const int caps;  // what the file it was read from holds
};

// A file type: texts are UTF-8 in memory; latin1 files are written in Latin-1.
struct Format {
    const char* displayName;
    const char* extension;
    int caps;
    bool latin1;
    bool (*read)(const std::string& text, const std::string& folder, Playlist& pl);  // false: not this format
    std::string (*write)(const Playlist& pl);
};

extern const Format formats[];
extern const int formatCount;

// File bytes as UTF-8 text (BOM dropped; text that is not UTF-8 is read as Latin-1).
std::string decode(const std::string& bytes);
// UTF-8 text as Latin-1 bytes ('?' for what Latin-1 lacks).
std::string latin1(const std::string& text);

}  // namespace playlist
