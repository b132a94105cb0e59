// Stand-in for the maker's native Peru core: the object core and the exports managed Peru calls.
#include "peru.h"

#include <cctype>

namespace peru {

Enum::Enum(const std::vector<Object*>& list) : items(list) {
    for (Object* o : items) o->addRef();
}

Enum::~Enum() {
    for (Object* o : items) o->release();
}

bool Enum::hasMore() {
    std::lock_guard<std::mutex> guard(lock);
    return cursor < items.size();
}

Object* Enum::next() {
    std::lock_guard<std::mutex> guard(lock);
    if (cursor >= items.size()) return nullptr;
    Object* o = items[cursor++];
    o->addRef();
    return o;
}

void* newString(const std::u16string& text) { return static_cast<Object*>(new String(text)); }
void* newString(const std::string& text) { return newString(fromUtf8(text)); }
void* newEnum(const std::vector<Object*>& items) { return static_cast<Object*>(new Enum(items)); }

std::u16string u16(const char16_t* s) { return s ? std::u16string(s) : std::u16string(); }
std::string utf8(const char16_t* s) { return utf8(u16(s)); }

std::string utf8(const std::u16string& s) {
    std::string out;
    for (size_t i = 0; i < s.size(); i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < s.size() && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) {
            out += char(c);
        } else if (c < 0x800) {
            out += char(0xC0 | (c >> 6));
            out += char(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            out += char(0xE0 | (c >> 12));
            out += char(0x80 | ((c >> 6) & 0x3F));
            out += char(0x80 | (c & 0x3F));
        } else {
            out += char(0xF0 | (c >> 18));
            out += char(0x80 | ((c >> 12) & 0x3F));
            out += char(0x80 | ((c >> 6) & 0x3F));
            out += char(0x80 | (c & 0x3F));
        }
    }
    return out;
}

std::u16string fromUtf8(const std::string& s) {
    std::u16string out;
    for (size_t i = 0; i < s.size();) {
        unsigned char b = s[i];
        uint32_t c;
        int extra;
        if (b < 0x80) { c = b; extra = 0; }
        else if ((b & 0xE0) == 0xC0) { c = b & 0x1F; extra = 1; }
        else if ((b & 0xF0) == 0xE0) { c = b & 0x0F; extra = 2; }
        else if ((b & 0xF8) == 0xF0) { c = b & 0x07; extra = 3; }
        else { c = 0xFFFD; extra = 0; }
        i++;
        for (int k = 0; k < extra; k++, i++) {
            if (i >= s.size() || (s[i] & 0xC0) != 0x80) { c = 0xFFFD; break; }
            c = (c << 6) | (s[i] & 0x3F);
        }
        if (c >= 0x10000) {
            c -= 0x10000;
            out += char16_t(0xD800 + (c >> 10));
            out += char16_t(0xDC00 + (c & 0x3FF));
        } else {
            out += char16_t(c);
        }
    }
    return out;
}

std::string uriToPath(const std::string& uri) {
    std::string p;
    if (uri.compare(0, 7, "file://") == 0) p = uri.substr(7);
    else if (!uri.empty() && uri[0] == '/') return uri;
    else return std::string();
    std::string out;
    for (size_t i = 0; i < p.size(); i++) {
        if (p[i] == '%' && i + 2 < p.size() && isxdigit((unsigned char)p[i + 1]) && isxdigit((unsigned char)p[i + 2])) {
            out += char(std::stoi(p.substr(i + 1, 2), nullptr, 16));
            i += 2;
        } else {
            out += p[i];
        }
    }
    return out;
}

std::string urlEncode(const std::string& s) {
    static const char* hex = "0123456789ABCDEF";
    std::string out;
    for (unsigned char c : s) {
        if (isalnum(c) || c == '-' || c == '_' || c == '.' || c == '~') out += char(c);
        else { out += '%'; out += hex[c >> 4]; out += hex[c & 15]; }
    }
    return out;
}

std::string pathToUri(const std::string& path) {
    std::string out = "file://";
    size_t start = 0;
    while (start <= path.size()) {
        size_t slash = path.find('/', start);
        if (slash == std::string::npos) slash = path.size();
        out += urlEncode(path.substr(start, slash - start));
        if (slash < path.size()) out += '/';
        start = slash + 1;
    }
    return out;
}

}  // namespace peru

using namespace peru;

PERU_EXPORT void PERU_AddRef(void* obj) {
    if (obj) static_cast<Object*>(obj)->addRef();
}

PERU_EXPORT void PERU_Release(void* obj) {
    if (obj) static_cast<Object*>(obj)->release();
}

PERU_EXPORT const char16_t* PERU_String_GetText(void* str) {
    String* s = as<String>(str);
    return s ? s->text.c_str() : nullptr;
}

PERU_EXPORT int32_t PERU_String_GetLength(void* str) {
    String* s = as<String>(str);
    return s ? int32_t(s->text.size()) : 0;
}

PERU_EXPORT int32_t PERU_Enum_HasMore(void* en) {
    Enum* e = as<Enum>(en);
    return e && e->hasMore() ? 1 : 0;
}

PERU_EXPORT void* PERU_Enum_Next(void* en) {
    Enum* e = as<Enum>(en);
    return e ? e->next() : nullptr;
}
