// Stand-in for the maker's portal.dll: the FreeDB portal, a CDDB client (cddb query / cddb read over HTTP,
// protocol level 6) talking to the server named by FREEDB_SERVER.
#include "portal.h"

#include <unistd.h>

#include <cstdlib>
#include <sstream>

using namespace portal;

namespace {

// Types.Param.ParamAppName, ParamAppVersion
const int PARAM_APP_NAME = 10, PARAM_APP_VERSION = 11;

struct Track {
    int64_t start, length, pregap;
};

class Query : public peru::Object {
public:
    std::vector<Track> tracks;
    // "cddb query <discid> <n> <offset>... <seconds>"; ex counts track 1 from its pregap start.
    std::string line(bool ex) const {
        std::vector<int64_t> offsets;
        for (const Track& t : tracks) offsets.push_back(t.start + 150);
        if (ex && !offsets.empty()) offsets[0] -= tracks[0].pregap;
        int64_t seconds = tracks.empty() ? 0 : (tracks.back().start + tracks.back().length + 150) / 75;
        uint32_t digits = 0;
        for (int64_t offset : offsets)
            for (int64_t n = offset / 75; n > 0; n /= 10) digits += uint32_t(n % 10);
        uint32_t length = uint32_t(seconds - (offsets.empty() ? 0 : offsets[0] / 75));
        char id[9];
        snprintf(id, sizeof(id), "%08x", ((digits % 255) << 24) | (length << 8) | uint32_t(tracks.size()));
        std::string text = std::string("cddb query ") + id + " " + std::to_string(tracks.size());
        for (int64_t offset : offsets) text += " " + std::to_string(offset);
        return text + " " + std::to_string(seconds);
    }
};

// "Artist / Title" split at the first " / "; no separator: the artist is empty.
void split(const std::string& text, std::string& artist, std::string& title) {
    size_t slash = text.find(" / ");
    artist = slash == std::string::npos ? std::string() : text.substr(0, slash);
    title = slash == std::string::npos ? text : text.substr(slash + 3);
}

class QueryResult : public peru::Object {
public:
    std::string genre, id, artist, album;
};

class QueryResponse : public Items {};

class ReadResponse : public peru::Object {
public:
    std::string year;
    std::vector<std::string> artists, titles;
};

// Sends one CDDB command; the answer's lines, or false with the last error set.
bool command(Portal* p, const std::string& cmd, std::vector<std::string>& lines) {
    std::string words = cmd;
    for (char& c : words) if (c == ' ') c = '+';
    const char* user = getenv("USER");
    char host[256] = "localhost";
    gethostname(host, sizeof(host) - 1);
    std::string app = p->param(PARAM_APP_NAME), version = p->param(PARAM_APP_VERSION);
    std::string url = p->uri();
    if (url.empty()) {
        setError(REQUEST_FAILED, "no CDDB server configured (FREEDB_SERVER)");
        return false;
    }
    url += "?cmd=" + words + "&hello=" + peru::urlEncode(user ? user : "user") + "+" + peru::urlEncode(host) + "+" +
           peru::urlEncode(app.empty() ? "Portal" : app) + "+" + peru::urlEncode(version.empty() ? "1.0" : version) +
           "&proto=6";
    peru::HttpResponse response = send("GET", url);
    if (response.status == 0) return false;
    std::istringstream in(response.body);
    for (std::string line; std::getline(in, line) && line != "." && line != ".\r";) {
        if (!line.empty() && line.back() == '\r') line.pop_back();
        lines.push_back(line);
    }
    if (response.status != 200 || lines.empty() || lines[0].compare(0, 1, "2") != 0) {
        setError(REQUEST_FAILED, cmd + ": " + (lines.empty() ? std::to_string(response.status) : lines[0]));
        return false;
    }
    return true;
}

// "<category> <discid> <Artist / Title>"
QueryResult* match(const std::string& line) {
    std::istringstream in(line);
    QueryResult* r = new QueryResult();
    in >> r->genre >> r->id;
    std::string rest;
    std::getline(in >> std::ws, rest);
    split(rest, r->artist, r->album);
    return r;
}

template <class T> char16_t* text(void* h, std::string T::*field) {
    T* o = peru::as<T>(h);
    return o ? newText(o->*field) : nullptr;
}

}  // namespace

PERU_EXPORT void* PORTAL_FreeDB_createQuery(void* h) {
    return portalOf(h, Kind::FreeDB) ? static_cast<peru::Object*>(new Query()) : nullptr;
}

PERU_EXPORT int32_t PORTAL_FreeDB_Query_addTrack(void* h, int64_t startBlock, int64_t lengthBlocks, int64_t pregap) {
    Query* q = peru::as<Query>(h);
    if (!q) return 0;
    q->tracks.push_back({startBlock, lengthBlocks, pregap});
    return 1;
}

PERU_EXPORT char16_t* PORTAL_FreeDB_Query_getQueryString(void* h) {
    Query* q = peru::as<Query>(h);
    return q ? newText(q->line(false)) : nullptr;
}

PERU_EXPORT char16_t* PORTAL_FreeDB_Query_getQueryStringEx(void* h) {
    Query* q = peru::as<Query>(h);
    return q ? newText(q->line(true)) : nullptr;
}

// 200: one match; 210/211: a list of matches; 202: none.
PERU_EXPORT void* PORTAL_FreeDB_query(void* h, void* query) {
    Portal* p = portalOf(h, Kind::FreeDB);
    Query* q = peru::as<Query>(query);
    std::vector<std::string> lines;
    if (!p || !q || !command(p, q->line(false), lines)) return nullptr;
    QueryResponse* response = new QueryResponse();
    if (lines[0].compare(0, 4, "200 ") == 0)
        response->items.push_back(match(lines[0].substr(4)));
    else if (lines[0].compare(0, 3, "202") != 0)
        for (size_t i = 1; i < lines.size(); i++) response->items.push_back(match(lines[i]));
    return static_cast<peru::Object*>(response);
}

PERU_EXPORT int32_t PORTAL_FreeDB_QueryResponse_getResultCount(void* h) { return itemCount<QueryResponse>(h); }
PERU_EXPORT void* PORTAL_FreeDB_QueryResponse_getResult(void* h, int32_t i) { return itemAt<QueryResponse>(h, i); }

PERU_EXPORT char16_t* PORTAL_FreeDB_QueryResult_getGenre(void* h) { return text(h, &QueryResult::genre); }
PERU_EXPORT char16_t* PORTAL_FreeDB_QueryResult_getID(void* h) { return text(h, &QueryResult::id); }
PERU_EXPORT char16_t* PORTAL_FreeDB_QueryResult_getArtist(void* h) { return text(h, &QueryResult::artist); }
PERU_EXPORT char16_t* PORTAL_FreeDB_QueryResult_getAlbumName(void* h) { return text(h, &QueryResult::album); }

// A query answer carries no year.
PERU_EXPORT char16_t* PORTAL_FreeDB_QueryResult_getYear(void* h) {
    return peru::as<QueryResult>(h) ? newText(std::string()) : nullptr;
}

// xmcd entry: DTITLE=Artist / Title, DYEAR=, TTITLEn=Title or Artist / Title (a key may span several lines).
PERU_EXPORT void* PORTAL_FreeDB_read(void* h, const char16_t* id, const char16_t* genre) {
    Portal* p = portalOf(h, Kind::FreeDB);
    std::vector<std::string> lines;
    if (!p || !command(p, "cddb read " + peru::utf8(genre) + " " + peru::utf8(id), lines)) return nullptr;
    std::map<std::string, std::string> values;
    for (size_t i = 1; i < lines.size(); i++) {
        size_t eq = lines[i].find('=');
        if (lines[i][0] != '#' && eq != std::string::npos) values[lines[i].substr(0, eq)] += lines[i].substr(eq + 1);
    }
    ReadResponse* r = new ReadResponse();
    std::string albumArtist, albumTitle;
    split(values["DTITLE"], albumArtist, albumTitle);
    r->year = values["DYEAR"];
    for (int n = 0; values.count("TTITLE" + std::to_string(n)); n++) {
        std::string artist, title;
        split(values["TTITLE" + std::to_string(n)], artist, title);
        r->artists.push_back(artist.empty() ? albumArtist : artist);
        r->titles.push_back(title);
    }
    return static_cast<peru::Object*>(r);
}

PERU_EXPORT int32_t PORTAL_FreeDB_ReadResponse_getTrackCount(void* h) {
    ReadResponse* r = peru::as<ReadResponse>(h);
    return r ? int32_t(r->titles.size()) : 0;
}

PERU_EXPORT char16_t* PORTAL_FreeDB_ReadResponse_getArtist(void* h, int32_t i) {
    ReadResponse* r = peru::as<ReadResponse>(h);
    return r && i >= 0 && size_t(i) < r->artists.size() ? newText(r->artists[i]) : nullptr;
}

PERU_EXPORT char16_t* PORTAL_FreeDB_ReadResponse_getTitle(void* h, int32_t i) {
    ReadResponse* r = peru::as<ReadResponse>(h);
    return r && i >= 0 && size_t(i) < r->titles.size() ? newText(r->titles[i]) : nullptr;
}

PERU_EXPORT char16_t* PORTAL_FreeDB_ReadResponse_getYear(void* h) { return text(h, &ReadResponse::year); }
