// Stand-in for the maker's native playlist_shared.dll: reading and writing CUE, M3U8, M3U, PLS, WPL and XSPF.
#include "playlist.h"

#include <charconv>
#include <cmath>
#include <cstdio>
#include <cstring>
#include <map>
#include <regex>

using namespace peru;

namespace playlist {

namespace {

const size_t npos = std::string::npos;

std::string trim(const std::string& s) {
    size_t a = s.find_first_not_of(" \t\r\n"), b = s.find_last_not_of(" \t\r\n");
    return a == npos ? std::string() : s.substr(a, b - a + 1);
}

std::vector<std::string> lines(const std::string& text) {
    std::vector<std::string> out;
    for (size_t start = 0; start < text.size();) {
        size_t end = text.find('\n', start);
        if (end == npos) end = text.size();
        out.push_back(trim(text.substr(start, end - start)));
        start = end + 1;
    }
    return out;
}

std::string lower(std::string s) {
    for (char& c : s) c = char(tolower((unsigned char)c));
    return s;
}

// Numbers are written and read without the locale.
std::string num(double v) {
    char buf[32];
    return std::string(buf, std::to_chars(buf, buf + sizeof buf, v).ptr);
}

double toNum(const std::string& s) {
    double v = 0;
    std::string t = trim(s);
    std::from_chars(t.data(), t.data() + t.size(), v);
    return v;
}

bool isUrl(const std::string& s) {
    return s.find("://") != npos && s.compare(0, 7, "file://") != 0;
}

// "/a/./b/../c" → "/a/c".
std::string normalize(const std::string& path) {
    std::vector<std::string> parts;
    for (size_t start = 1; start <= path.size();) {
        size_t slash = path.find('/', start);
        if (slash == npos) slash = path.size();
        std::string seg = path.substr(start, slash - start);
        if (seg == "..") {
            if (!parts.empty()) parts.pop_back();
        } else if (!seg.empty() && seg != ".") {
            parts.push_back(seg);
        }
        start = slash + 1;
    }
    std::string out;
    for (const std::string& p : parts) out += "/" + p;
    return out.empty() ? "/" : out;
}

// URI of an entry read from a file: URLs stay, paths (relative to the playlist's folder or absolute) become file URIs.
std::string entryUri(const std::string& folder, const std::string& entry) {
    if (entry.empty() || isUrl(entry) || entry.compare(0, 7, "file://") == 0) return entry;
    return pathToUri(normalize(entry[0] == '/' ? entry : folder + "/" + entry));
}

// Text a path-based format stores for an item's URI: the local path (relative ones stay relative), or the URL.
std::string itemPath(const std::string& uri) {
    if (isUrl(uri) || (!uri.empty() && uri[0] == '/')) return uri;
    return uriToPath(uri.compare(0, 7, "file://") == 0 ? uri : "file://" + uri);
}

// URI reference XSPF stores for an item's URI: escaped, relative ones stay relative.
std::string itemLocation(const std::string& uri) {
    std::string path = itemPath(uri);
    if (isUrl(path)) return path;
    std::string escaped = pathToUri(path);
    return path[0] == '/' ? escaped : escaped.substr(7);
}

// ---- M3U, M3U8: "#EXTINF:<seconds>,<title>" before each path.

bool readM3u(const std::string& text, const std::string& folder, Playlist& pl) {
    std::string title;
    double duration = 0;
    for (const std::string& line : lines(text)) {
        if (line.compare(0, 8, "#EXTINF:") == 0) {
            size_t comma = line.find(',');
            duration = std::max(0.0, toNum(line.substr(8, comma == npos ? npos : comma - 8)));
            title = comma == npos ? std::string() : line.substr(comma + 1);
        } else if (!line.empty() && line[0] != '#') {
            Item* item = pl.add();
            item->uri = entryUri(folder, line);
            item->title = title;
            item->duration = duration;
            title.clear();
            duration = 0;
        }
    }
    return true;
}

std::string writeM3u(const Playlist& pl) {
    std::string out = "#EXTM3U\n";
    for (const Item* item : pl.items)
        out += "#EXTINF:" + (item->duration > 0 ? num(item->duration) : "-1") + "," + item->title + "\n" +
               itemPath(item->uri) + "\n";
    return out;
}

// ---- PLS: "[playlist]", FileN, TitleN, LengthN.

bool readPls(const std::string& text, const std::string& folder, Playlist& pl) {
    struct Entry { std::string file, title; double length = 0; };
    std::map<int, Entry> entries;
    bool found = false, inList = false;
    for (const std::string& line : lines(text)) {
        if (!line.empty() && line[0] == '[') {
            inList = lower(line) == "[playlist]";
            found = found || inList;
            continue;
        }
        size_t eq = line.find('=');
        std::string key = lower(line.substr(0, eq));
        size_t digit = key.find_first_of("0123456789");
        if (!inList || eq == npos || digit == npos) continue;
        Entry& e = entries[atoi(key.c_str() + digit)];
        key.resize(digit);
        std::string value = line.substr(eq + 1);
        if (key == "file") e.file = value;
        else if (key == "title") e.title = value;
        else if (key == "length") e.length = std::max(0.0, toNum(value));
    }
    for (const auto& [n, e] : entries) {
        if (e.file.empty()) continue;
        Item* item = pl.add();
        item->uri = entryUri(folder, e.file);
        item->title = e.title;
        item->duration = e.length;
    }
    return found;
}

std::string writePls(const Playlist& pl) {
    std::string out = "[playlist]\n";
    int n = 0;
    for (const Item* item : pl.items) {
        std::string i = std::to_string(++n);
        out += "File" + i + "=" + itemPath(item->uri) + "\nTitle" + i + "=" + item->title + "\nLength" + i + "=" +
               (item->duration > 0 ? num(item->duration) : "-1") + "\n";
    }
    return out + "NumberOfEntries=" + std::to_string(n) + "\nVersion=2\n";
}

// ---- XML of WPL and XSPF.

std::string xmlEscape(const std::string& s) {
    std::string out;
    for (char c : s) {
        switch (c) {
            case '&': out += "&amp;"; break;
            case '<': out += "&lt;"; break;
            case '>': out += "&gt;"; break;
            case '"': out += "&quot;"; break;
            default: out += c;
        }
    }
    return out;
}

std::string xmlUnescape(const std::string& s) {
    static const std::map<std::string, std::string> named = {
        {"amp", "&"}, {"lt", "<"}, {"gt", ">"}, {"quot", "\""}, {"apos", "'"}};
    std::string out;
    for (size_t i = 0; i < s.size(); i++) {
        size_t semi = s[i] == '&' ? s.find(';', i) : npos;
        std::string name = semi == npos ? std::string() : s.substr(i + 1, semi - i - 1);
        if (named.count(name)) {
            out += named.at(name);
        } else if (name.size() > 1 && name[0] == '#') {
            bool hex = name[1] == 'x' || name[1] == 'X';
            out += utf8(std::u16string(1, char16_t(strtol(name.c_str() + (hex ? 2 : 1), nullptr, hex ? 16 : 10))));
        } else {
            out += s[i];
            continue;
        }
        i = semi;
    }
    return out;
}

struct Element { std::string attributes, inner; };

// Next <name …>…</name> or <name …/> at or after pos; pos moves past it.
bool nextElement(const std::string& xml, const std::string& name, size_t& pos, Element& e) {
    std::string open = "<" + name;
    for (size_t at = xml.find(open, pos); at != npos; at = xml.find(open, at + 1)) {
        size_t p = at + open.size();
        if (p >= xml.size() || !strchr(" \t\r\n/>", xml[p])) continue;
        size_t gt = xml.find('>', p);
        if (gt == npos) return false;
        bool empty = xml[gt - 1] == '/';
        e.attributes = xml.substr(p, gt - p - (empty ? 1 : 0));
        e.inner.clear();
        pos = gt + 1;
        if (empty) return true;
        size_t close = xml.find("</" + name + ">", pos);
        if (close == npos) return false;
        e.inner = xml.substr(pos, close - pos);
        pos = close + name.size() + 3;
        return true;
    }
    return false;
}

// Text of the first <name> element in xml, "" when there is none.
std::string child(const std::string& xml, const std::string& name) {
    size_t pos = 0;
    Element e;
    return nextElement(xml, name, pos, e) ? xmlUnescape(e.inner) : std::string();
}

std::string attribute(const std::string& attributes, const std::string& name) {
    std::smatch m;
    if (!std::regex_search(attributes, m, std::regex("\\s" + name + "\\s*=\\s*(\"([^\"]*)\"|'([^']*)')"))) return "";
    return xmlUnescape(m[2].matched ? m[2].str() : m[3].str());
}

void tag(std::string& out, const char* name, const std::string& value) {
    if (!value.empty()) out += "      <" + std::string(name) + ">" + xmlEscape(value) + "</" + name + ">\n";
}

// ---- WPL: <smil><body><seq><media src="path"/>…

bool readWpl(const std::string& text, const std::string& folder, Playlist& pl) {
    if (text.find("<smil") == npos) return false;
    size_t pos = 0;
    Element media;
    while (nextElement(text, "media", pos, media)) {
        std::string src = attribute(media.attributes, "src");
        if (!src.empty()) pl.add()->uri = entryUri(folder, src);
    }
    return true;
}

std::string writeWpl(const Playlist& pl) {
    std::string out = "<?wpl version=\"1.0\"?>\n<smil>\n  <body>\n    <seq>\n";
    for (const Item* item : pl.items) out += "      <media src=\"" + xmlEscape(itemPath(item->uri)) + "\"/>\n";
    return out + "    </seq>\n  </body>\n</smil>\n";
}

// ---- XSPF: <playlist><title/><creator/><trackList><track><location/><title/><creator/><album/><duration>ms…

bool readXspf(const std::string& text, const std::string& folder, Playlist& pl) {
    if (text.find("<playlist") == npos) return false;
    size_t pos = text.find("<trackList");
    if (pos == npos) pos = text.size();
    std::string head = text.substr(0, pos);
    if (!child(head, "title").empty()) pl.album = child(head, "title");
    if (!child(head, "creator").empty()) pl.albumArtist = child(head, "creator");
    Element track;
    while (nextElement(text, "track", pos, track)) {
        std::string location = trim(child(track.inner, "location"));
        Item* item = pl.add();
        item->uri = isUrl(location) ? location : entryUri(folder, uriToPath("file://" + location));
        item->title = child(track.inner, "title");
        item->artist = child(track.inner, "creator");
        item->album = child(track.inner, "album");
        item->duration = toNum(child(track.inner, "duration")) / 1000;
    }
    return true;
}

std::string writeXspf(const Playlist& pl) {
    std::string out = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<playlist version=\"1\" xmlns=\"http://xspf.org/ns/0/\">\n";
    if (pl.album) out += "  <title>" + xmlEscape(*pl.album) + "</title>\n";
    if (pl.albumArtist) out += "  <creator>" + xmlEscape(*pl.albumArtist) + "</creator>\n";
    out += "  <trackList>\n";
    for (const Item* item : pl.items) {
        out += "    <track>\n";
        tag(out, "location", itemLocation(item->uri));
        tag(out, "title", item->title);
        tag(out, "creator", item->artist);
        tag(out, "album", item->album);
        if (item->duration > 0) tag(out, "duration", std::to_string(llround(item->duration * 1000)));
        out += "    </track>\n";
    }
    return out + "  </trackList>\n</playlist>\n";
}

// ---- CUE: sheet TITLE/PERFORMER = album/album artist; FILE blocks of TRACKs with TITLE, PERFORMER, INDEX 01.
// A track lasts until the next track of the same file; the last one of a file to the file's end.

std::string cueTime(double seconds) {
    long frames = lround(seconds * 75);
    char buf[32];
    snprintf(buf, sizeof buf, "%02ld:%02ld:%02ld", frames / 75 / 60, frames / 75 % 60, frames % 75);
    return buf;
}

bool readCue(const std::string& text, const std::string& folder, Playlist& pl) {
    std::string file, album, performer;
    Item* track = nullptr;
    for (const std::string& line : lines(text)) {
        std::string command = line.substr(0, line.find(' '));
        std::string rest = trim(line.substr(command.size()));
        size_t q1 = rest.find('"'), q2 = rest.rfind('"');
        std::string arg = q1 == 0 && q2 > 0 ? rest.substr(1, q2 - 1) : rest;
        if (command == "FILE") {
            file = entryUri(folder, q1 == 0 ? arg : rest.substr(0, rest.rfind(' ')));
            track = nullptr;
        } else if (command == "TRACK") {
            track = pl.add();
            track->uri = file;
            track->album = album;
            track->artist = performer;
        } else if (command == "TITLE") {
            (track ? track->title : album) = arg;
        } else if (command == "PERFORMER") {
            (track ? track->artist : performer) = arg;
        } else if (command == "INDEX" && track && rest.compare(0, 3, "01 ") == 0) {
            int m = 0, s = 0, f = 0;
            sscanf(rest.c_str() + 3, "%d:%d:%d", &m, &s, &f);
            track->offset = m * 60 + s + f / 75.0;
        }
    }
    if (!album.empty()) pl.album = album;
    if (!performer.empty()) pl.albumArtist = performer;
    for (size_t i = 0; i + 1 < pl.items.size(); i++)
        if (pl.items[i + 1]->uri == pl.items[i]->uri) pl.items[i]->duration = pl.items[i + 1]->offset - pl.items[i]->offset;
    return true;
}

std::string writeCue(const Playlist& pl) {
    std::string out, album = pl.album ? *pl.album : pl.items.empty() ? "" : pl.items[0]->album;
    if (pl.albumArtist) out += "PERFORMER \"" + *pl.albumArtist + "\"\n";
    if (!album.empty()) out += "TITLE \"" + album + "\"\n";
    for (size_t i = 0; i < pl.items.size(); i++) {
        const Item* item = pl.items[i];
        if (i == 0 || item->uri != pl.items[i - 1]->uri) {
            std::string path = itemPath(item->uri);
            bool mp3 = path.size() > 4 && lower(path.substr(path.size() - 4)) == ".mp3";
            out += "FILE \"" + path + "\" " + (mp3 ? "MP3" : "WAVE") + "\n";
        }
        char number[32];
        snprintf(number, sizeof number, "  TRACK %02d AUDIO\n", int(i + 1));
        out += number;
        if (!item->title.empty()) out += "    TITLE \"" + item->title + "\"\n";
        if (!item->artist.empty()) out += "    PERFORMER \"" + item->artist + "\"\n";
        out += "    INDEX 01 " + cueTime(item->offset) + "\n";
    }
    return out;
}

}  // namespace

const Format formats[] = {
    {"CUE sheet", ".cue", Caps_All, false, readCue, writeCue},
    {"M3U playlist (UTF-8)", ".m3u8", Caps_Title_Offset_Duration, false, readM3u, writeM3u},
    {"M3U playlist", ".m3u", Caps_Title_Offset_Duration, true, readM3u, writeM3u},
    {"PLS playlist", ".pls", Caps_Title_Offset_Duration, false, readPls, writePls},
    {"Windows Media playlist", ".wpl", Caps_Title_Offset_Duration, false, readWpl, writeWpl},
    {"XSPF playlist", ".xspf", Caps_All, false, readXspf, writeXspf},
};
const int formatCount = sizeof formats / sizeof formats[0];

std::string decode(const std::string& bytes) {
    if (bytes.compare(0, 3, "\xEF\xBB\xBF") == 0) return bytes.substr(3);
    if (fromUtf8(bytes).find(u'\uFFFD') == std::u16string::npos) return bytes;
    std::u16string text;
    for (unsigned char c : bytes) text += char16_t(c);
    return utf8(text);
}

std::string latin1(const std::string& text) {
    std::string out;
    for (char16_t c : fromUtf8(text)) out += c < 0x100 ? char(c) : '?';
    return out;
}

}  // namespace playlist
