/*
 * Stand-in for Windows' user32.dll, for running the tests off Windows; not Windows' code.
 *
 * Windows here are entries of an in-memory table, each with its parent, style, extended style,
 * rectangle and place in its parent's stacking order. Nothing is drawn and no message is sent.
 * Only the functions that the code run here and the tests call are exported, under the plain
 * names that P/Invoke looks up first. The test project builds it with gcc into its output
 * folder as libuser32.dll.so, where Mono looks for user32.dll.
 */
#include <pthread.h>
#include <stdint.h>

#define MAX_WINDOWS 4096
#define HANDLE_STEP 16 /* keeps handles clear of HWND_TOP (0) and HWND_BOTTOM (1) */

#define GWL_STYLE (-16)
#define GWL_EXSTYLE (-20)

#define SWP_NOSIZE 0x0001
#define SWP_NOMOVE 0x0002
#define SWP_NOZORDER 0x0004

#define HWND_BOTTOM ((void *) 1)

#define GW_HWNDFIRST 0
#define GW_HWNDLAST 1
#define GW_HWNDNEXT 2
#define GW_HWNDPREV 3
#define GW_CHILD 5

typedef struct window {
    int used;
    struct window *parent;      /* NULL for a top-level window */
    struct window *first_child; /* the top of the children's stack */
    struct window *next;        /* the sibling just below */
    struct window *prev;        /* the sibling just above */
    int32_t style;
    int32_t ex_style;
    int32_t x, y, width, height;
} window;

typedef struct {
    int32_t left, top, right, bottom;
} rect;

static window windows[MAX_WINDOWS];
static window *first_top_level;
static int created;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static void *handle_of(window *w)
{
    return w ? (void *) (intptr_t) ((w - windows + 1) * HANDLE_STEP) : NULL;
}

static window *window_of(void *handle)
{
    intptr_t value = (intptr_t) handle;
    if (value <= 0 || value % HANDLE_STEP != 0 || value / HANDLE_STEP > MAX_WINDOWS)
        return NULL;
    window *w = &windows[value / HANDLE_STEP - 1];
    return w->used ? w : NULL;
}

static window **first_of(window *parent)
{
    return parent ? &parent->first_child : &first_top_level;
}

static void unlink_window(window *w)
{
    if (w->prev)
        w->prev->next = w->next;
    else
        *first_of(w->parent) = w->next;
    if (w->next)
        w->next->prev = w->prev;
    w->next = w->prev = NULL;
}

/* Links the window directly below 'above', or at the top of the stack when 'above' is NULL. */
static void link_window(window *w, window *above)
{
    window **first = first_of(w->parent);
    w->prev = above;
    w->next = above ? above->next : *first;
    if (w->next)
        w->next->prev = w;
    if (above)
        above->next = w;
    else
        *first = w;
}

static void destroy(window *w)
{
    while (w->first_child)
        destroy(w->first_child);
    unlink_window(w);
    w->used = 0;
}

void *CreateWindowEx(uint32_t ex_style, const void *class_name, const void *window_name, uint32_t style,
                     int32_t x, int32_t y, int32_t width, int32_t height,
                     void *parent, void *menu, void *instance, void *param)
{
    pthread_mutex_lock(&lock);
    window *p = window_of(parent);
    window *w = NULL;
    if ((parent == NULL || p) && created < MAX_WINDOWS) {
        w = &windows[created++];
        *w = (window) { 1, p, NULL, NULL, NULL, (int32_t) style, (int32_t) ex_style, x, y, width, height };
        link_window(w, NULL);
    }
    pthread_mutex_unlock(&lock);
    return handle_of(w);
}

int32_t DestroyWindow(void *handle)
{
    pthread_mutex_lock(&lock);
    window *w = window_of(handle);
    if (w)
        destroy(w);
    pthread_mutex_unlock(&lock);
    return w != NULL;
}

int32_t IsWindow(void *handle)
{
    pthread_mutex_lock(&lock);
    int32_t result = window_of(handle) != NULL;
    pthread_mutex_unlock(&lock);
    return result;
}

void *GetParent(void *handle)
{
    pthread_mutex_lock(&lock);
    window *w = window_of(handle);
    void *result = w ? handle_of(w->parent) : NULL;
    pthread_mutex_unlock(&lock);
    return result;
}

/* Returns the previous parent, or NULL when the window or the new parent is not a window. */
void *SetParent(void *handle, void *new_parent)
{
    pthread_mutex_lock(&lock);
    window *w = window_of(handle);
    window *p = window_of(new_parent);
    void *result = NULL;
    if (w && (new_parent == NULL || p)) {
        result = handle_of(w->parent);
        unlink_window(w);
        w->parent = p;
        link_window(w, NULL);
    }
    pthread_mutex_unlock(&lock);
    return result;
}

int32_t GetWindowLong(void *handle, int32_t index)
{
    pthread_mutex_lock(&lock);
    window *w = window_of(handle);
    int32_t result = !w ? 0 : index == GWL_STYLE ? w->style : index == GWL_EXSTYLE ? w->ex_style : 0;
    pthread_mutex_unlock(&lock);
    return result;
}

/* Returns the previous value. */
int32_t SetWindowLong(void *handle, int32_t index, int32_t value)
{
    pthread_mutex_lock(&lock);
    window *w = window_of(handle);
    int32_t result = 0;
    if (w && index == GWL_STYLE) {
        result = w->style;
        w->style = value;
    } else if (w && index == GWL_EXSTYLE) {
        result = w->ex_style;
        w->ex_style = value;
    }
    pthread_mutex_unlock(&lock);
    return result;
}

/* Fails, as Windows does, when the window or the sibling to insert after is not a window. */
int32_t SetWindowPos(void *handle, void *insert_after, int32_t x, int32_t y, int32_t width, int32_t height,
                     uint32_t flags)
{
    pthread_mutex_lock(&lock);
    window *w = window_of(handle);
    window *above = NULL;
    int32_t ok = w != NULL;
    if (ok && !(flags & SWP_NOZORDER) && (intptr_t) insert_after > (intptr_t) HWND_BOTTOM) {
        above = window_of(insert_after);
        ok = above && above->parent == w->parent;
    }
    if (ok && !(flags & SWP_NOZORDER) && above != w) {
        unlink_window(w);
        if (insert_after == HWND_BOTTOM)
            for (above = *first_of(w->parent); above && above->next; above = above->next)
                ;
        link_window(w, above);
    }
    if (ok && !(flags & SWP_NOMOVE)) {
        w->x = x;
        w->y = y;
    }
    if (ok && !(flags & SWP_NOSIZE)) {
        w->width = width;
        w->height = height;
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

void *GetWindow(void *handle, uint32_t command)
{
    pthread_mutex_lock(&lock);
    window *w = window_of(handle);
    window *result = NULL;
    if (w && command == GW_CHILD)
        result = w->first_child;
    else if (w && command == GW_HWNDNEXT)
        result = w->next;
    else if (w && command == GW_HWNDPREV)
        result = w->prev;
    else if (w && (command == GW_HWNDFIRST || command == GW_HWNDLAST))
        for (result = *first_of(w->parent); command == GW_HWNDLAST && result->next; result = result->next)
            ;
    pthread_mutex_unlock(&lock);
    return handle_of(result);
}

int32_t GetClientRect(void *handle, rect *client)
{
    pthread_mutex_lock(&lock);
    window *w = window_of(handle);
    if (w)
        *client = (rect) { 0, 0, w->width, w->height };
    pthread_mutex_unlock(&lock);
    return w != NULL;
}
