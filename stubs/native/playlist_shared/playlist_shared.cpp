// Stand-in for the maker's native playlist_shared.dll: the exports Playlist.Interop calls (PlaylistFactory,
// PlaylistFileType, Playlist, PlayListItem). Local files only; the format follows the file's extension.
#include "playlist.h"

#include <fstream>
#include <iterator>

using namespace peru;
using namespace playlist;

namespace {

class FileType : public Object {
public:
    explicit FileType(const Format* format) : format(format) {}
    const Format* const format;
};

void* handle(Object* o) { return o; }

std::string path(const char16_t* uri) { return uriToPath(utf8(uri)); }

// ".M3U", "m3u" → the m3u format.
const Format* formatOfExtension(std::string ext) {
    for (char& c : ext) c = char(tolower((unsigned char)c));
    if (ext.empty() || ext[0] != '.') ext = "." + ext;
    for (int i = 0; i < formatCount; i++)
        if (ext == formats[i].extension) return &formats[i];
    return nullptr;
}

const Format* formatOfFile(const std::string& path) {
    size_t dot = path.rfind('.');
    if (dot == std::string::npos || path.find('/', dot) != std::string::npos) return nullptr;
    return formatOfExtension(path.substr(dot));
}

const Format* formatOfType(void* type) {
    FileType* t = as<FileType>(type);
    return t ? t->format : nullptr;
}

void* load(const Format* format, const std::string& path) {
    std::ifstream in(path, std::ios::binary);
    if (!format || !in) return nullptr;
    std::string bytes((std::istreambuf_iterator<char>(in)), std::istreambuf_iterator<char>());
    if (in.bad()) return nullptr;
    Playlist* pl = new Playlist(format->caps);
    if (!format->read(decode(bytes), path.substr(0, path.rfind('/')), *pl)) {
        pl->release();
        return nullptr;
    }
    return handle(pl);
}

int save(const Format* format, void* playlist, const std::string& path) {
    Playlist* pl = as<Playlist>(playlist);
    if (!format || !pl || path.empty()) return 0;
    std::string text = format->write(*pl);
    if (format->latin1) text = latin1(text);
    std::ofstream out(path, std::ios::binary);
    out << text;
    out.close();
    return out ? 1 : 0;
}

void* text(void* obj, std::string Item::*field) {
    Item* item = as<Item>(obj);
    return item ? newString(item->*field) : nullptr;
}

int setText(void* obj, std::string Item::*field, const char16_t* value) {
    Item* item = as<Item>(obj);
    if (!item) return 0;
    item->*field = utf8(value);
    return 1;
}

double number(void* obj, double Item::*field) {
    Item* item = as<Item>(obj);
    return item ? item->*field : 0;
}

int setNumber(void* obj, double Item::*field, double value) {
    Item* item = as<Item>(obj);
    if (!item) return 0;
    item->*field = value;
    return 1;
}

void* optionalText(void* obj, std::optional<std::string> Playlist::*field) {
    Playlist* pl = as<Playlist>(obj);
    return pl && pl->*field ? newString(*(pl->*field)) : nullptr;
}

int setOptionalText(void* obj, std::optional<std::string> Playlist::*field, const char16_t* value) {
    Playlist* pl = as<Playlist>(obj);
    if (!pl) return 0;
    pl->*field = value ? std::optional<std::string>(utf8(value)) : std::nullopt;
    return 1;
}

}  // namespace

// ---- PlaylistFactory

PERU_EXPORT void* playlist_shared_PlaylistFactory_loadPlaylist(const char16_t* uri) {
    return load(formatOfFile(path(uri)), path(uri));
}

PERU_EXPORT int32_t playlist_shared_PlaylistFactory_savePlaylist(void* playlist, const char16_t* uri) {
    return save(formatOfFile(path(uri)), playlist, path(uri));
}

PERU_EXPORT void* playlist_shared_PlaylistFactory_getEmptyPlaylist() {
    return handle(new Playlist(Caps_All));
}

PERU_EXPORT int32_t playlist_shared_PlaylistFactory_isPlaylistSupported(const char16_t* uri) {
    return formatOfFile(utf8(uri)) ? 1 : 0;
}

PERU_EXPORT int32_t playlist_shared_PlaylistFactory_getSupportedFileTypesCount() {
    return formatCount;
}

PERU_EXPORT void* playlist_shared_PlaylistFactory_getSupportedFileTypeAt(int32_t index) {
    return index >= 0 && index < formatCount ? handle(new FileType(&formats[index])) : nullptr;
}

// ---- PlaylistFileType

PERU_EXPORT void* playlist_shared_PlaylistFileType_loadPlaylist(void* type, const char16_t* uri) {
    return load(formatOfType(type), path(uri));
}

PERU_EXPORT int32_t playlist_shared_PlaylistFileType_savePlaylist(void* type, void* playlist, const char16_t* uri) {
    return save(formatOfType(type), playlist, path(uri));
}

PERU_EXPORT int32_t playlist_shared_PlaylistFileType_isExtensionSupported(void* type, const char16_t* ext) {
    const Format* format = formatOfType(type);
    return format && formatOfExtension(utf8(ext)) == format ? 1 : 0;
}

PERU_EXPORT void* playlist_shared_PlaylistFileType_getDisplayName(void* type) {
    const Format* format = formatOfType(type);
    return format ? newString(std::string(format->displayName)) : nullptr;
}

PERU_EXPORT int32_t playlist_shared_PlaylistFileType_getExtensionsCount(void* type) {
    return formatOfType(type) ? 1 : 0;
}

PERU_EXPORT void* playlist_shared_PlaylistFileType_getExtensionAt(void* type, int32_t index) {
    const Format* format = formatOfType(type);
    return format && index == 0 ? newString(std::string(format->extension)) : nullptr;
}

// ---- Playlist

PERU_EXPORT int32_t playlist_shared_Playlist_getItemsCount(void* playlist) {
    Playlist* pl = as<Playlist>(playlist);
    return pl ? int32_t(pl->items.size()) : 0;
}

PERU_EXPORT void* playlist_shared_Playlist_getItemAt(void* playlist, int32_t index) {
    Playlist* pl = as<Playlist>(playlist);
    return pl ? itemAt(pl->items, index) : nullptr;
}

PERU_EXPORT int32_t playlist_shared_Playlist_addItem(void* playlist, void* item) {
    Playlist* pl = as<Playlist>(playlist);
    Item* it = as<Item>(item);
    if (!pl || !it) return 0;
    it->addRef();
    pl->items.push_back(it);
    return 1;
}

PERU_EXPORT int32_t playlist_shared_Playlist_getCaps(void* playlist) {
    Playlist* pl = as<Playlist>(playlist);
    return pl ? pl->caps : 0;
}

PERU_EXPORT void* playlist_shared_Playlist_getAlbum(void* playlist) {
    return optionalText(playlist, &Playlist::album);
}

PERU_EXPORT int32_t playlist_shared_Playlist_setAlbum(void* playlist, const char16_t* album) {
    return setOptionalText(playlist, &Playlist::album, album);
}

PERU_EXPORT void* playlist_shared_Playlist_getAlbumArtist(void* playlist) {
    return optionalText(playlist, &Playlist::albumArtist);
}

PERU_EXPORT int32_t playlist_shared_Playlist_setAlbumArtist(void* playlist, const char16_t* artist) {
    return setOptionalText(playlist, &Playlist::albumArtist, artist);
}

// ---- PlayListItem

PERU_EXPORT void* playlist_shared_PlayListItem_createNew() {
    return handle(new Item());
}

PERU_EXPORT void* playlist_shared_PlayListItem_createNew1(const char16_t* uri, const char16_t* title) {
    Item* item = new Item();
    item->uri = utf8(uri);
    item->title = utf8(title);
    return handle(item);
}

PERU_EXPORT void* playlist_shared_PlayListItem_getTitle(void* item) { return text(item, &Item::title); }
PERU_EXPORT int32_t playlist_shared_PlayListItem_setTitle(void* item, const char16_t* v) { return setText(item, &Item::title, v); }
PERU_EXPORT void* playlist_shared_PlayListItem_getUri(void* item) { return text(item, &Item::uri); }
PERU_EXPORT int32_t playlist_shared_PlayListItem_setUri(void* item, const char16_t* v) { return setText(item, &Item::uri, v); }
PERU_EXPORT void* playlist_shared_PlayListItem_getAlbum(void* item) { return text(item, &Item::album); }
PERU_EXPORT int32_t playlist_shared_PlayListItem_setAlbum(void* item, const char16_t* v) { return setText(item, &Item::album, v); }
PERU_EXPORT void* playlist_shared_PlayListItem_getArtist(void* item) { return text(item, &Item::artist); }
PERU_EXPORT int32_t playlist_shared_PlayListItem_setArtist(void* item, const char16_t* v) { return setText(item, &Item::artist, v); }

PERU_EXPORT double playlist_shared_PlayListItem_getSourceStartOffset(void* item) { return number(item, &Item::offset); }
PERU_EXPORT int32_t playlist_shared_PlayListItem_setSourceStartOffset(void* item, double v) { return setNumber(item, &Item::offset, v); }
PERU_EXPORT double playlist_shared_PlayListItem_getDuration(void* item) { return number(item, &Item::duration); }
PERU_EXPORT int32_t playlist_shared_PlayListItem_setDuration(void* item, double v) { return setNumber(item, &Item::duration, v); }
