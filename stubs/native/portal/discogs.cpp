// Stand-in for the maker's portal.dll: the Discogs portal (release search on the server named by
// PORTAL_SERVER) and its image manager (downloads cover images into a local cache folder).
#include "portal.h"

#include <dirent.h>
#include <sys/stat.h>
#include <unistd.h>

#include <cstdlib>
#include <fstream>

using namespace portal;

namespace {

class Search : public peru::Object {
public:
    std::string artist, title;
};

class SearchResultItem : public peru::Object {
public:
    std::string title, imageUrl;
};

class SearchResult : public Items {};

// Cache folder <$TMPDIR or /tmp>/<sub-folder>.
class ImageManager : public peru::Object {
public:
    std::string folder;
};

std::string fileName(const std::string& url) {
    std::string path = url.substr(0, url.find_first_of("?#"));
    return path.substr(path.rfind('/') + 1);
}

// Downloads the image unless the cache has it; the local file URI or nullptr.
char16_t* cached(ImageManager* m, const std::string& url) {
    std::string name = fileName(url);
    if (name.empty()) {
        setError(REQUEST_FAILED, "no image file in \"" + url + "\"");
        return nullptr;
    }
    std::string path = m->folder + "/" + name;
    if (access(path.c_str(), F_OK) != 0) {
        peru::HttpResponse response = send("GET", url);
        if (response.status == 0) return nullptr;
        if (response.status != 200) {
            setError(REQUEST_FAILED, "GET " + url + ": " + std::to_string(response.status));
            return nullptr;
        }
        mkdir(m->folder.c_str(), 0755);
        std::ofstream(path, std::ios::binary) << response.body;
    }
    return newText(peru::pathToUri(path));
}

}  // namespace

// Discogs

PERU_EXPORT void* PORTAL_Discogs_createSearch(void* h) {
    return portalOf(h, Kind::Discogs) ? static_cast<peru::Object*>(new Search()) : nullptr;
}

PERU_EXPORT int32_t PORTAL_Discogs_Search_setTitle(void* h, const char16_t* title) {
    Search* s = peru::as<Search>(h);
    if (!s) return 0;
    s->title = peru::utf8(title);
    return 1;
}

PERU_EXPORT int32_t PORTAL_Discogs_Search_setArtist(void* h, const char16_t* artist) {
    Search* s = peru::as<Search>(h);
    if (!s) return 0;
    s->artist = peru::utf8(artist);
    return 1;
}

PERU_EXPORT void* PORTAL_Discogs_executeSearch(void* h, void* search) {
    Portal* p = portalOf(h, Kind::Discogs);
    Search* s = peru::as<Search>(search);
    if (!p || !s) return nullptr;
    Json answer;
    if (!requestJson("GET", p->uri() + "database/search?artist=" + peru::urlEncode(s->artist) +
                     "&release_title=" + peru::urlEncode(s->title) + "&type=release", answer))
        return nullptr;
    SearchResult* result = new SearchResult();
    for (const Json& release : answer["results"].items) {
        SearchResultItem* item = new SearchResultItem();
        item->title = release["title"].str();
        item->imageUrl = release["cover_image"].str();
        result->items.push_back(item);
    }
    return static_cast<peru::Object*>(result);
}

PERU_EXPORT int32_t PORTAL_Discogs_SearchResult_getItemCount(void* h) { return itemCount<SearchResult>(h); }
PERU_EXPORT void* PORTAL_Discogs_SearchResult_getItemAt(void* h, int32_t i) { return itemAt<SearchResult>(h, i); }

PERU_EXPORT char16_t* PORTAL_Discogs_SearchResultItem_getTitle(void* h) {
    SearchResultItem* item = peru::as<SearchResultItem>(h);
    return item ? newText(item->title) : nullptr;
}

PERU_EXPORT char16_t* PORTAL_Discogs_SearchResultItem_getImageUrl(void* h) {
    SearchResultItem* item = peru::as<SearchResultItem>(h);
    return item && !item->imageUrl.empty() ? newText(item->imageUrl) : nullptr;
}

// ImageManager

PERU_EXPORT void* PORTAL_Discogs_ImageManager_create(const char16_t* subFolder) {
    const char* temp = getenv("TMPDIR");
    ImageManager* m = new ImageManager();
    m->folder = std::string(temp && *temp ? temp : "/tmp") + "/" + peru::utf8(subFolder);
    return static_cast<peru::Object*>(m);
}

PERU_EXPORT char16_t* PORTAL_Discogs_ImageManager_getLocalTempFolderUri(void* h) {
    ImageManager* m = peru::as<ImageManager>(h);
    return m ? newText(peru::pathToUri(m->folder + "/")) : nullptr;
}

// Image <index> of the release, as the server's release page lists them.
PERU_EXPORT char16_t* PORTAL_Discogs_ImageManager_getImage(void* h, int32_t releaseId, int32_t index) {
    ImageManager* m = peru::as<ImageManager>(h);
    Json release;
    if (!m || !requestJson("GET", serverUrl("discogs/releases/" + std::to_string(releaseId)), release))
        return nullptr;
    const std::vector<Json>& images = release["images"].items;
    if (index < 0 || size_t(index) >= images.size()) {
        setError(REQUEST_FAILED, "release " + std::to_string(releaseId) + " has no image " + std::to_string(index));
        return nullptr;
    }
    return cached(m, images[index]["uri"].str());
}

PERU_EXPORT char16_t* PORTAL_Discogs_ImageManager_getImage1(void* h, const char16_t* onlineImageUri) {
    ImageManager* m = peru::as<ImageManager>(h);
    return m ? cached(m, peru::utf8(onlineImageUri)) : nullptr;
}

PERU_EXPORT int32_t PORTAL_Discogs_ImageManager_clearCache(void* h) {
    ImageManager* m = peru::as<ImageManager>(h);
    if (!m) return 0;
    if (DIR* dir = opendir(m->folder.c_str())) {
        while (dirent* entry = readdir(dir))
            if (entry->d_type != DT_DIR) unlink((m->folder + "/" + entry->d_name).c_str());
        closedir(dir);
    }
    return 1;
}
