/*
 * Stand-in for the Windows Media Format SDK's WMVCore.dll metadata editor, for running
 * WMVLibrary off Windows. Written from the library's calls: WMCreateEditor gives an object
 * with IWMMetadataEditor2 and IWMHeaderInfo3 (vtables in the order of
 * src/WindowsMediaInterfaces.cs) that reads and rewrites the attributes and markers of an
 * ASF file's Header Object. Built by stubs/WMVCore/WMVCore.targets as libWMVCore.so.
 */
#include <iconv.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>

typedef int32_t HRESULT;
#define S_OK					0
#define E_NOTIMPL				((HRESULT)0x80004001)
#define E_NOINTERFACE			((HRESULT)0x80004002)
#define E_FAIL					((HRESULT)0x80004005)
#define NS_E_INVALID_REQUEST	((HRESULT)0xC00D002B)
#define NS_E_FILE_OPEN_FAILED	((HRESULT)0xC00D001D)
#define ASF_E_NOTFOUND			((HRESULT)0xC00D07F0)

/* WMT_ATTR_DATATYPE */
enum { T_DWORD, T_STRING, T_BINARY, T_BOOL, T_QWORD, T_WORD, T_GUID };
/* ASF value type (0 string, 1 bytes, 2 BOOL, 3 DWORD, 4 QWORD, 5 WORD) to WMT and back;
   ASF has no GUID type, so a GUID is kept as its 16 bytes. */
static const int32_t asfToWmt[6] = { T_STRING, T_BINARY, T_BOOL, T_DWORD, T_QWORD, T_WORD };
static const uint16_t wmtToAsf[7] = { 3, 0, 1, 2, 4, 5, 1 };

static const uint8_t HEADER_ID[16] = { 0x30, 0x26, 0xB2, 0x75, 0x8E, 0x66, 0xCF, 0x11, 0xA6, 0xD9, 0x00, 0xAA, 0x00, 0x62, 0xCE, 0x6C };
static const uint8_t FILEPROPS_ID[16] = { 0xA1, 0xDC, 0xAB, 0x8C, 0x47, 0xA9, 0xCF, 0x11, 0x8E, 0xE4, 0x00, 0xC0, 0x0C, 0x20, 0x53, 0x65 };
static const uint8_t CONTENT_ID[16] = { 0x33, 0x26, 0xB2, 0x75, 0x8E, 0x66, 0xCF, 0x11, 0xA6, 0xD9, 0x00, 0xAA, 0x00, 0x62, 0xCE, 0x6C };
static const uint8_t EXTCONTENT_ID[16] = { 0x40, 0xA4, 0xD0, 0xD2, 0x07, 0xE3, 0xD2, 0x11, 0x97, 0xF0, 0x00, 0xA0, 0xC9, 0x5E, 0xA8, 0x50 };
static const uint8_t MARKER_ID[16] = { 0x01, 0xCD, 0x87, 0xF4, 0x51, 0xA9, 0xCF, 0x11, 0x8E, 0xE6, 0x00, 0xC0, 0x0C, 0x20, 0x53, 0x65 };
static const uint8_t MARKER_RESERVED[16] = { 0x20, 0xDB, 0xFE, 0x4C, 0xF6, 0x75, 0xCF, 0x11, 0x9C, 0x0F, 0x00, 0xA0, 0xC9, 0x03, 0x49, 0xCB };
static const uint8_t IID_IUNKNOWN[16] = { 0, 0, 0, 0, 0, 0, 0, 0, 0xC0, 0, 0, 0, 0, 0, 0, 0x46 };
static const uint8_t IID_EDITOR2[16] = { 0xE3, 0xFF, 0x3C, 0x20, 0x18, 0x2E, 0xDF, 0x4F, 0xB5, 0x9D, 0x6E, 0x71, 0x53, 0x05, 0x34, 0xCF };
static const uint8_t IID_HEADERINFO3[16] = { 0xE3, 0x68, 0xCC, 0x15, 0xCC, 0x27, 0xCD, 0x4E, 0xB2, 0x22, 0x3F, 0x5D, 0x02, 0xD8, 0x0B, 0xD5 };

/* The five attributes of the Content Description Object, in its order. */
static const char *contentNames[5] = { "Title", "Author", "Copyright", "Description", "Rating" };

/* WM/Picture as the library passes it: MIME pointer, picture type, description pointer,
   DWORD data length, data pointer, packed. */
#define PICTURE_SIZE	(3 * sizeof(void *) + 5)

typedef struct { uint16_t *name; int32_t type; uint8_t *value; uint32_t length; } Attr;
typedef struct { uint16_t *name; uint64_t offset, time; uint32_t sendTime, flags; } Marker;
typedef void (*Method)(void);
typedef struct Editor Editor;
typedef struct { const Method *vtable; Editor *editor; } Iface;

struct Editor
{
	Iface metadataEditor, headerInfo;
	uint32_t refs;
	char *path;
	FILE *file;			/* held open and locked from Open to Close */
	uint8_t *header;		/* the Header Object as the file now holds it */
	uint64_t headerSize, preroll, playDuration;
	Attr *attrs;
	int attrCount;
	Marker *markers;
	int markerCount;
	int dirty;
};

#define EDITOR(self)	(((Iface *)(self))->editor)

/* Little-endian numbers of n bytes. */
static uint64_t rd(const uint8_t *p, int n)
{
	uint64_t v = 0;
	while (n--)
		v = v << 8 | p[n];
	return v;
}

static void wr(uint8_t *p, uint64_t v, int n)
{
	int i;
	for (i = 0; i < n; i++)
		p[i] = (uint8_t)(v >> 8 * i);
}

/* A growing buffer that a new Header Object or picture value is written into. */
typedef struct { uint8_t *p; size_t n; } Buf;

static size_t put(Buf *b, const void *src, size_t n)
{
	size_t at = b->n;
	b->p = realloc(b->p, b->n + n + 1);
	if (src)
		memcpy(b->p + at, src, n);
	else
		memset(b->p + at, 0, n);
	b->n += n;
	return at;
}

static void putNumber(Buf *b, uint64_t v, int n)
{
	size_t at = put(b, NULL, n);
	wr(b->p + at, v, n);
}

/* A bounded reader over an object's body; a read past its end marks it bad. */
typedef struct { const uint8_t *p, *end; int bad; } Reader;

static const uint8_t *take(Reader *r, size_t n)
{
	const uint8_t *at = r->p;
	if ((size_t)(r->end - r->p) < n)
	{
		r->bad = 1;
		return NULL;
	}
	r->p += n;
	return at;
}

static uint64_t get(Reader *r, int n)
{
	const uint8_t *p = take(r, n);
	return p ? rd(p, n) : 0;
}

static size_t wlen(const uint16_t *s)
{
	size_t n = 0;
	while (s && s[n])
		n++;
	return n;
}

/* A null-terminated copy of a UTF-16LE string of the given byte length. */
static uint16_t *wcopy(const void *bytes, size_t n)
{
	uint16_t *s = calloc(n / 2 + 1, 2);
	memcpy(s, bytes, n / 2 * 2);
	return s;
}

static uint16_t *wascii(const char *a)
{
	uint16_t *s = calloc(strlen(a) + 1, 2);
	size_t i;
	for (i = 0; a[i]; i++)
		s[i] = (uint8_t)a[i];
	return s;
}

static int wequal(const uint16_t *s, const uint16_t *t)
{
	while (*s && *s == *t)
		s++, t++;
	return *s == *t;
}

static int wis(const uint16_t *s, const char *a)
{
	while (*s && *s == (uint8_t)*a)
		s++, a++;
	return *s == (uint8_t)*a;
}

/* Index of the Content Description string that an attribute is saved as, or -1. */
static int contentIndex(const Attr *a)
{
	int i;
	for (i = 0; i < 5; i++)
		if (a->type == T_STRING && wis(a->name, contentNames[i]))
			return i;
	return -1;
}

static int isPicture(const Attr *a)
{
	return a->type == T_BINARY && wis(a->name, "WM/Picture");
}

static int findAttr(Editor *e, const uint16_t *name)
{
	int i;
	for (i = 0; i < e->attrCount; i++)
		if (wequal(e->attrs[i].name, name))
			return i;
	return -1;
}

/* The attribute of that name when replace is set and it exists, else a new one at the end;
   takes the name. */
static Attr *slot(Editor *e, uint16_t *name, int replace)
{
	int i = replace ? findAttr(e, name) : -1;
	Attr *a;
	if (i >= 0)
	{
		free(name);
		return &e->attrs[i];
	}
	e->attrs = realloc(e->attrs, (e->attrCount + 1) * sizeof(Attr));
	a = &e->attrs[e->attrCount++];
	memset(a, 0, sizeof(Attr));
	a->name = name;
	return a;
}

/* Sets a value. From the library, a string gets its terminating null and WM/Picture's packed
   struct is followed into the ASF form: BYTE type, DWORD data length, MIME type and
   description with their nulls, then the data. */
static HRESULT store(Attr *a, int32_t type, const uint8_t *value, uint64_t length, int fromLibrary)
{
	Buf b = { NULL, 0 };
	if (type < T_DWORD || type > T_GUID)
		return NS_E_INVALID_REQUEST;
	a->type = type;
	if (fromLibrary && isPicture(a))
	{
		const uint16_t *mime, *description;
		const uint8_t *data;
		if (length != PICTURE_SIZE)
			return NS_E_INVALID_REQUEST;
		memcpy(&mime, value, sizeof(void *));
		memcpy(&description, value + sizeof(void *) + 1, sizeof(void *));
		memcpy(&data, value + 2 * sizeof(void *) + 5, sizeof(void *));
		length = rd(value + 2 * sizeof(void *) + 1, 4);
		putNumber(&b, value[sizeof(void *)], 1);
		putNumber(&b, length, 4);
		put(&b, mime, wlen(mime) * 2);
		putNumber(&b, 0, 2);
		put(&b, description, wlen(description) * 2);
		putNumber(&b, 0, 2);
		put(&b, data, length);
	}
	else
	{
		put(&b, value, length);
		if (type == T_STRING && (length < 2 || value[length - 2] || value[length - 1]))
			putNumber(&b, 0, 2);
	}
	/* An Extended Content Description value has a WORD length. */
	if (b.n > 0xFFFF)
	{
		free(b.p);
		return NS_E_INVALID_REQUEST;
	}
	free(a->value);
	a->value = b.p;
	a->length = (uint32_t)b.n;
	return S_OK;
}

/* The packed struct of a stored picture, its pointers into the stored value. */
static HRESULT pictureStruct(const Attr *a, uint8_t *out)
{
	Reader r = { a->value, a->value + a->length, 0 };
	const uint8_t *type = take(&r, 1), *mime, *description, *data;
	uint32_t length = (uint32_t)get(&r, 4);
	mime = r.p;
	while (!r.bad && get(&r, 2))
		;
	description = r.p;
	while (!r.bad && get(&r, 2))
		;
	data = take(&r, length);
	if (r.bad)
		return E_FAIL;
	memcpy(out, &mime, sizeof(void *));
	out[sizeof(void *)] = *type;
	memcpy(out + sizeof(void *) + 1, &description, sizeof(void *));
	wr(out + 2 * sizeof(void *) + 1, length, 4);
	memcpy(out + 2 * sizeof(void *) + 5, &data, sizeof(void *));
	return S_OK;
}

static void clear(Editor *e)
{
	int i;
	for (i = 0; i < e->attrCount; i++)
	{
		free(e->attrs[i].name);
		free(e->attrs[i].value);
	}
	for (i = 0; i < e->markerCount; i++)
		free(e->markers[i].name);
	free(e->attrs);
	free(e->markers);
	free(e->header);
	free(e->path);
	if (e->file)
		fclose(e->file);
	memset(&e->path, 0, sizeof(Editor) - offsetof(Editor, path));
}

/* Reads the objects of the Header Object that hold attributes and markers. */
static HRESULT parse(Editor *e)
{
	Reader objects = { e->header + 30, e->header + e->headerSize, 0 };
	while (objects.p < objects.end && !objects.bad)
	{
		const uint8_t *id = take(&objects, 16);
		uint64_t size = get(&objects, 8);
		Reader r = { objects.p, objects.p, 0 };
		int i, count;
		if (size < 24 || !take(&objects, size - 24))
			return E_FAIL;
		r.end = objects.p;
		if (!memcmp(id, FILEPROPS_ID, 16))
		{
			uint8_t duration[8];
			take(&r, 40);
			e->playDuration = get(&r, 8);
			take(&r, 8);
			e->preroll = get(&r, 8);
			wr(duration, e->playDuration > e->preroll * 10000 ? e->playDuration - e->preroll * 10000 : 0, 8);
			store(slot(e, wascii("Duration"), 1), T_QWORD, duration, 8, 0);
		}
		else if (!memcmp(id, CONTENT_ID, 16))
		{
			uint16_t lengths[5];
			for (i = 0; i < 5; i++)
				lengths[i] = (uint16_t)get(&r, 2);
			for (i = 0; i < 5; i++)
			{
				const uint8_t *s = take(&r, lengths[i]);
				if (s && lengths[i] >= 2 && (s[0] || s[1]))
					store(slot(e, wascii(contentNames[i]), 1), T_STRING, s, lengths[i], 0);
			}
		}
		else if (!memcmp(id, EXTCONTENT_ID, 16))
		{
			count = (int)get(&r, 2);
			for (i = 0; i < count && !r.bad; i++)
			{
				size_t nameLength = get(&r, 2);
				const uint8_t *name = take(&r, nameLength);
				uint16_t type = (uint16_t)get(&r, 2);
				size_t length = get(&r, 2);
				const uint8_t *value = take(&r, length);
				if (!r.bad && type < 6)
				{
					Attr a = { wcopy(name, nameLength), asfToWmt[type] };
					store(slot(e, a.name, contentIndex(&a) >= 0), a.type, value, length, 0);
				}
			}
		}
		else if (!memcmp(id, MARKER_ID, 16))
		{
			take(&r, 16);
			count = (int)get(&r, 4);
			take(&r, 2);
			take(&r, get(&r, 2));
			for (i = 0; i < count && !r.bad; i++)
			{
				Marker m;
				m.offset = get(&r, 8);
				m.time = get(&r, 8);
				get(&r, 2);
				m.sendTime = (uint32_t)get(&r, 4);
				m.flags = (uint32_t)get(&r, 4);
				size_t length = get(&r, 4) * 2;
				const uint8_t *name = take(&r, length);
				m.name = wcopy(name, name ? length : 0);
				e->markers = realloc(e->markers, (e->markerCount + 1) * sizeof(Marker));
				e->markers[e->markerCount++] = m;
			}
		}
		if (r.bad)
			return E_FAIL;
	}
	return objects.bad ? E_FAIL : S_OK;
}

static size_t beginObject(Buf *b, const uint8_t *id)
{
	size_t at = put(b, id, 16);
	putNumber(b, 0, 8);
	return at;
}

static void endObject(Buf *b, size_t at)
{
	wr(b->p + at + 16, b->n - at, 8);
}

/* Writes a new Header Object, then the rest of the file as it was. */
static HRESULT save(Editor *e)
{
	Buf b = { NULL, 0 };
	Attr *content[5] = { NULL };
	size_t fileProps = 0, at, length, n;
	uint32_t objectCount = 0, descriptors = 0;
	uint64_t offset, tail;
	uint8_t chunk[65536];
	char *temp;
	FILE *in, *out;
	int i, j;
	if (!e->dirty)
		return S_OK;
	put(&b, e->header, 30);
	for (offset = 30; offset < e->headerSize; offset += length)
	{
		const uint8_t *object = e->header + offset;
		length = rd(object + 16, 8);
		if (!memcmp(object, CONTENT_ID, 16) || !memcmp(object, EXTCONTENT_ID, 16) || !memcmp(object, MARKER_ID, 16))
			continue;
		at = put(&b, object, length);
		objectCount++;
		if (!memcmp(object, FILEPROPS_ID, 16))
			fileProps = at + 24;
	}
	for (i = 0; i < e->attrCount; i++)
	{
		if ((j = contentIndex(&e->attrs[i])) >= 0)
			content[j] = &e->attrs[i];
		else if (!wis(e->attrs[i].name, "Duration"))
			descriptors++;
		else if (fileProps)
			e->playDuration = rd(e->attrs[i].value, 8) + e->preroll * 10000;
	}
	if (content[0] || content[1] || content[2] || content[3] || content[4])
	{
		at = beginObject(&b, CONTENT_ID);
		for (i = 0; i < 5; i++)
			putNumber(&b, content[i] ? content[i]->length : 0, 2);
		for (i = 0; i < 5; i++)
			if (content[i])
				put(&b, content[i]->value, content[i]->length);
		endObject(&b, at);
		objectCount++;
	}
	if (descriptors)
	{
		at = beginObject(&b, EXTCONTENT_ID);
		putNumber(&b, descriptors, 2);
		for (i = 0; i < e->attrCount; i++)
		{
			Attr *a = &e->attrs[i];
			if (contentIndex(a) >= 0 || wis(a->name, "Duration"))
				continue;
			putNumber(&b, (wlen(a->name) + 1) * 2, 2);
			put(&b, a->name, (wlen(a->name) + 1) * 2);
			putNumber(&b, wmtToAsf[a->type], 2);
			putNumber(&b, a->length, 2);
			put(&b, a->value, a->length);
		}
		endObject(&b, at);
		objectCount++;
	}
	if (e->markerCount)
	{
		at = beginObject(&b, MARKER_ID);
		put(&b, MARKER_RESERVED, 16);
		putNumber(&b, e->markerCount, 4);
		putNumber(&b, 0, 4);
		for (i = 0; i < e->markerCount; i++)
		{
			Marker *m = &e->markers[i];
			size_t chars = wlen(m->name) + 1;
			putNumber(&b, m->offset, 8);
			putNumber(&b, m->time, 8);
			putNumber(&b, 12 + chars * 2, 2);
			putNumber(&b, m->sendTime, 4);
			putNumber(&b, m->flags, 4);
			putNumber(&b, chars, 4);
			put(&b, m->name, chars * 2);
		}
		endObject(&b, at);
		objectCount++;
	}
	wr(b.p + 16, b.n, 8);
	wr(b.p + 24, objectCount, 4);

	temp = malloc(strlen(e->path) + 5);
	sprintf(temp, "%s.tmp", e->path);
	in = e->file;
	out = in ? fopen(temp, "wb") : NULL;
	if (!in || !out || fseeko(in, 0, SEEK_END))
	{
		if (out)
			fclose(out);
		free(temp);
		free(b.p);
		return NS_E_FILE_OPEN_FAILED;
	}
	tail = (uint64_t)ftello(in) - e->headerSize;
	if (fileProps)
	{
		wr(b.p + fileProps + 16, b.n + tail, 8);
		wr(b.p + fileProps + 40, e->playDuration, 8);
	}
	fwrite(b.p, 1, b.n, out);
	fseeko(in, (off_t)e->headerSize, SEEK_SET);
	while ((n = fread(chunk, 1, sizeof chunk, in)) > 0)
		fwrite(chunk, 1, n, out);
	if (fclose(out) || rename(temp, e->path))
	{
		free(temp);
		free(b.p);
		return E_FAIL;
	}
	fclose(in);
	e->file = fopen(e->path, "rb");
	if (e->file)
		flock(fileno(e->file), LOCK_EX | LOCK_NB);
	free(temp);
	free(e->header);
	e->header = b.p;
	e->headerSize = b.n;
	e->dirty = 0;
	return S_OK;
}

/* IUnknown, shared by both interfaces. */
static HRESULT QueryInterface(void *self, const uint8_t *iid, void **out)
{
	Editor *e = EDITOR(self);
	if (!memcmp(iid, IID_IUNKNOWN, 16) || !memcmp(iid, IID_EDITOR2, 16))
		*out = &e->metadataEditor;
	else if (!memcmp(iid, IID_HEADERINFO3, 16))
		*out = &e->headerInfo;
	else
	{
		*out = NULL;
		return E_NOINTERFACE;
	}
	e->refs++;
	return S_OK;
}

static uint32_t AddRef(void *self)
{
	return ++EDITOR(self)->refs;
}

static uint32_t Release(void *self)
{
	Editor *e = EDITOR(self);
	uint32_t refs = --e->refs;
	if (!refs)
	{
		clear(e);
		free(e);
	}
	return refs;
}

/* Every slot that the library never calls. */
static HRESULT NotImplemented(void *self)
{
	return E_NOTIMPL;
}

/* IWMMetadataEditor2 */
static HRESULT Open(void *self, const uint16_t *filename)
{
	Editor *e = EDITOR(self);
	iconv_t utf8 = iconv_open("UTF-8", "UTF-16LE");
	char *in = (char *)filename, *out;
	size_t inLeft = wlen(filename) * 2, outLeft = inLeft * 2;
	uint8_t head[30];
	FILE *f;
	HRESULT hr = E_FAIL;
	clear(e);
	e->path = out = calloc(outLeft + 1, 1);
	iconv(utf8, &in, &inLeft, &out, &outLeft);
	iconv_close(utf8);
	f = fopen(e->path, "rb");
	if (!f || flock(fileno(f), LOCK_EX | LOCK_NB))
	{
		if (f)
			fclose(f);
		return NS_E_FILE_OPEN_FAILED;
	}
	e->file = f;
	if (fread(head, 1, 30, f) == 30 && !memcmp(head, HEADER_ID, 16) && rd(head + 16, 8) >= 30 && rd(head + 16, 8) < 0x10000000)
	{
		e->headerSize = rd(head + 16, 8);
		e->header = malloc(e->headerSize);
		rewind(f);
		if (fread(e->header, 1, e->headerSize, f) == e->headerSize)
			hr = parse(e);
	}
	if (hr != S_OK)
		clear(e);
	return hr;
}

static HRESULT Flush(void *self)
{
	return save(EDITOR(self));
}

static HRESULT Close(void *self)
{
	Editor *e = EDITOR(self);
	HRESULT hr = save(e);
	clear(e);
	return hr;
}

/* IWMHeaderInfo3 */
static HRESULT GetMarkerCount(void *self, uint16_t *count)
{
	*count = (uint16_t)EDITOR(self)->markerCount;
	return S_OK;
}

static HRESULT GetMarker(void *self, uint16_t index, uint16_t *name, uint16_t *nameLength, uint64_t *time)
{
	Editor *e = EDITOR(self);
	Marker *m;
	uint16_t need;
	if (index >= e->markerCount)
		return NS_E_INVALID_REQUEST;
	m = &e->markers[index];
	need = (uint16_t)(wlen(m->name) + 1);
	if (name && *nameLength < need)
		return NS_E_INVALID_REQUEST;
	if (name)
		memcpy(name, m->name, need * 2);
	*nameLength = need;
	*time = m->time > e->preroll * 10000 ? m->time - e->preroll * 10000 : 0;
	return S_OK;
}

static HRESULT AddMarker(void *self, const uint16_t *name, uint64_t time)
{
	Editor *e = EDITOR(self);
	Marker m = { wcopy(name, wlen(name) * 2), 0, time + e->preroll * 10000, 0, 0 };
	e->markers = realloc(e->markers, (e->markerCount + 1) * sizeof(Marker));
	e->markers[e->markerCount++] = m;
	e->dirty = 1;
	return S_OK;
}

static HRESULT RemoveMarker(void *self, uint16_t index)
{
	Editor *e = EDITOR(self);
	if (index >= e->markerCount)
		return NS_E_INVALID_REQUEST;
	free(e->markers[index].name);
	memmove(&e->markers[index], &e->markers[index + 1], (--e->markerCount - index) * sizeof(Marker));
	e->dirty = 1;
	return S_OK;
}

static HRESULT GetAttributeCountEx(void *self, uint16_t stream, uint16_t *count)
{
	*count = stream ? 0 : (uint16_t)EDITOR(self)->attrCount;
	return S_OK;
}

/* Two passes: a NULL name or value buffer gets the length needed. */
static HRESULT GetAttributeByIndexEx(void *self, uint16_t stream, uint16_t index, uint16_t *name, uint16_t *nameLength,
	int32_t *type, uint16_t *language, uint8_t *value, uint32_t *length)
{
	Editor *e = EDITOR(self);
	uint8_t picture[PICTURE_SIZE];
	const uint8_t *v;
	uint32_t n;
	uint16_t need;
	Attr *a;
	if (stream || index >= e->attrCount)
		return ASF_E_NOTFOUND;
	a = &e->attrs[index];
	v = a->value;
	n = a->length;
	if (isPicture(a))
	{
		if (pictureStruct(a, picture) != S_OK)
			return E_FAIL;
		v = picture;
		n = PICTURE_SIZE;
	}
	need = (uint16_t)(wlen(a->name) + 1);
	if ((name && *nameLength < need) || (value && *length < n))
		return NS_E_INVALID_REQUEST;
	if (name)
		memcpy(name, a->name, need * 2);
	if (value)
		memcpy(value, v, n);
	*nameLength = need;
	*length = n;
	*type = a->type;
	*language = 0;
	return S_OK;
}

static HRESULT ModifyAttribute(void *self, uint16_t stream, uint16_t index, int32_t type, uint16_t language,
	const uint8_t *value, uint32_t length)
{
	Editor *e = EDITOR(self);
	if (stream || index >= e->attrCount)
		return ASF_E_NOTFOUND;
	e->dirty = 1;
	return store(&e->attrs[index], type, value, length, 1);
}

static HRESULT AddAttribute(void *self, uint16_t stream, const uint16_t *name, uint16_t *index, int32_t type,
	uint16_t language, const uint8_t *value, uint32_t length)
{
	Editor *e = EDITOR(self);
	HRESULT hr;
	if (stream)
		return NS_E_INVALID_REQUEST;
	hr = store(slot(e, wcopy(name, wlen(name) * 2), 0), type, value, length, 1);
	if (hr != S_OK)
	{
		free(e->attrs[--e->attrCount].name);
		return hr;
	}
	*index = (uint16_t)(e->attrCount - 1);
	e->dirty = 1;
	return S_OK;
}

static HRESULT DeleteAttribute(void *self, uint16_t stream, uint16_t index)
{
	Editor *e = EDITOR(self);
	if (stream || index >= e->attrCount)
		return ASF_E_NOTFOUND;
	free(e->attrs[index].name);
	free(e->attrs[index].value);
	memmove(&e->attrs[index], &e->attrs[index + 1], (--e->attrCount - index) * sizeof(Attr));
	e->dirty = 1;
	return S_OK;
}

#define NI	(Method)NotImplemented
/* IUnknown, then Open, Close, Flush, OpenEx. */
static const Method metadataEditorVtable[] = { (Method)QueryInterface, (Method)AddRef, (Method)Release,
	(Method)Open, (Method)Close, (Method)Flush, NI };
/* IUnknown, then GetAttributeCount, GetAttributeByIndex, GetAttributeByName, SetAttribute,
   GetMarkerCount, GetMarker, AddMarker, RemoveMarker, GetScriptCount, GetScript, AddScript,
   RemoveScript, GetCodecInfoCount, GetCodecInfo, GetAttributeCountEx, GetAttributeIndices,
   GetAttributeByIndexEx, ModifyAttribute, AddAttribute, DeleteAttribute, AddCodecInfo. */
static const Method headerInfoVtable[] = { (Method)QueryInterface, (Method)AddRef, (Method)Release,
	NI, NI, NI, NI, (Method)GetMarkerCount, (Method)GetMarker, (Method)AddMarker, (Method)RemoveMarker,
	NI, NI, NI, NI, NI, NI, (Method)GetAttributeCountEx, NI, (Method)GetAttributeByIndexEx,
	(Method)ModifyAttribute, (Method)AddAttribute, (Method)DeleteAttribute, NI };

HRESULT WMCreateEditor(void **editor)
{
	Editor *e = calloc(1, sizeof(Editor));
	e->metadataEditor.vtable = metadataEditorVtable;
	e->metadataEditor.editor = e;
	e->headerInfo.vtable = headerInfoVtable;
	e->headerInfo.editor = e;
	e->refs = 1;
	*editor = &e->metadataEditor;
	return S_OK;
}
