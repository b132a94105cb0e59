// Stand-in for the maker's native Peru core: reference-counted objects, UTF-16 string objects and
// enumerators shared by the native stand-ins, plus text, URI and HTTP helpers they all need.
#pragma once

#include <atomic>
#include <cstdint>
#include <map>
#include <memory>
#include <mutex>
#include <string>
#include <vector>

#define PERU_EXPORT extern "C" __attribute__((visibility("default")))

namespace peru {

// Base of every handle the stand-ins hand to managed code. Created with one reference.
class Object {
public:
    Object() : refs(1) {}
    virtual ~Object() {}
    void addRef() { refs.fetch_add(1); }
    void release() { if (refs.fetch_sub(1) == 1) delete this; }
private:
    std::atomic<int> refs;
};

// Immutable UTF-16 text.
class String : public Object {
public:
    explicit String(const std::u16string& t) : text(t) {}
    const std::u16string text;
};

// Fixed list of objects with one cursor shared by all readers.
class Enum : public Object {
public:
    explicit Enum(const std::vector<Object*>& items);
    ~Enum() override;
    bool hasMore();
    Object* next();  // +1 reference, or nullptr at the end
private:
    std::vector<Object*> items;
    size_t cursor = 0;
    std::mutex lock;
};

// Settings: a "registry:HKEY_CURRENT_USER/<path>" store is kept in one file per path under
// $XDG_CONFIG_HOME (or ~/.config); every handle on the same path shares its values; sub-stores are key prefixes.
class ValueStore : public Object {
public:
    static ValueStore* open(const std::string& uri);  // nullptr for other URIs
    ~ValueStore() override;
    ValueStore* subStore(const std::string& name);
    bool load(const std::string& name, std::string& value);
    void store(const std::string& name, const std::string& value);
    void flush();
    struct Data;
private:
    ValueStore(std::shared_ptr<Data> data, const std::string& prefix) : data(data), prefix(prefix) {}
    std::shared_ptr<Data> data;
    std::string prefix;
};

// A handle as the given kind of object, or nullptr (also for NULL).
template <class T> T* as(void* handle) {
    return handle ? dynamic_cast<T*>(static_cast<Object*>(handle)) : nullptr;
}

// +1 item of a list, nullptr for a bad index.
template <class T> void* itemAt(const std::vector<T*>& list, int32_t i) {
    if (i < 0 || size_t(i) >= list.size()) return nullptr;
    list[i]->addRef();
    return static_cast<Object*>(list[i]);
}

// +1 string object for managed Peru.String, or nullptr for a null text.
void* newString(const std::u16string& text);
void* newString(const std::string& utf8);

// Takes its own reference on every item.
void* newEnum(const std::vector<Object*>& items);

std::u16string u16(const char16_t* s);            // null → ""
std::string utf8(const char16_t* s);              // null → ""
std::string utf8(const std::u16string& s);
std::u16string fromUtf8(const std::string& s);

// "file:///a%20b/c" or "/a b/c" → "/a b/c"; other schemes → "".
std::string uriToPath(const std::string& uri);
// "/a b/c" → "file:///a%20b/c".
std::string pathToUri(const std::string& path);
std::string urlEncode(const std::string& s);

// Plain HTTP/1.1 client ("http://host:port/path?query" only).
struct HttpResponse {
    int status = 0;          // 0: no connection
    std::string body;
    std::string error;
};
HttpResponse httpRequest(const std::string& method, const std::string& url,
                         const std::map<std::string, std::string>& headers = {},
                         const std::string& body = std::string());

}  // namespace peru
