/* Stand-in for Windows' kernel32/winmm file-mapping and event API (not available off Windows):
 * named mappings on POSIX shared memory, named events on POSIX semaphores. Loaded through a dllmap
 * under Mono. A mapping or event name is removed when the handle of the process that created it closes. */
#include <errno.h>
#include <fcntl.h>
#include <semaphore.h>
#include <signal.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

#define WAIT_OBJECT_0 0u
#define WAIT_TIMEOUT 0x102u
#define INFINITE 0xFFFFFFFFu

typedef struct handle
{
    int fd;        /* mapping: shared memory descriptor, -1 for an event */
    sem_t *event;  /* event: named semaphore */
    int creator;
    char name[256];
} handle;

typedef struct view
{
    void *address;
    size_t size;
    struct view *next;
} view;

static view *views;

/* Names this process created: Windows drops them when the process ends, so an interrupted game removes them too. */
static char created[16][256];
static int createdCount;

static void remove_created(int signal)
{
    for (int i = 0; i < createdCount; i++)
    {
        shm_unlink(created[i]);
        sem_unlink(created[i]);
    }
    raise(signal);
}

static void posix_name(const char *name, char *out)
{
    size_t n = 0;
    out[n++] = '/';
    for (; *name && n < 250; name++)
        out[n++] = (*name == '\\' || *name == '/') ? '_' : *name;
    out[n] = 0;
}

static handle *new_handle(int fd, sem_t *event, int creator, const char *name)
{
    handle *h = calloc(1, sizeof(handle));
    h->fd = fd;
    h->event = event;
    h->creator = creator;
    strcpy(h->name, name);
    if (creator && createdCount < 16)
    {
        strcpy(created[createdCount++], name);
        struct sigaction action = { .sa_handler = remove_created, .sa_flags = SA_RESETHAND };
        sigaction(SIGINT, &action, NULL);
        sigaction(SIGTERM, &action, NULL);
    }
    return h;
}

void *CreateFileMappingA(intptr_t file, void *attributes, unsigned protect, unsigned sizeHigh, unsigned sizeLow, const char *name)
{
    char path[256];
    struct stat st;
    off_t size = ((off_t)sizeHigh << 32) | sizeLow;
    int creator = 1;
    posix_name(name, path);
    int fd = shm_open(path, O_RDWR | O_CREAT | O_EXCL, 0666);
    if (fd < 0 && errno == EEXIST)
    {
        creator = 0;
        fd = shm_open(path, O_RDWR, 0666);
    }
    if (fd < 0)
        return NULL;
    if (fstat(fd, &st) == 0 && st.st_size < size && ftruncate(fd, size) != 0)
    {
        close(fd);
        return NULL;
    }
    return new_handle(fd, NULL, creator, path);
}

void *OpenFileMappingA(unsigned access, int inherit, const char *name)
{
    char path[256];
    posix_name(name, path);
    int fd = shm_open(path, O_RDWR, 0666);
    return fd < 0 ? NULL : new_handle(fd, NULL, 0, path);
}

void *MapViewOfFile(handle *mapping, unsigned access, unsigned offsetHigh, unsigned offsetLow, unsigned size)
{
    struct stat st;
    off_t offset = ((off_t)offsetHigh << 32) | offsetLow;
    if (mapping == NULL || mapping->fd < 0)
        return NULL;
    if (size == 0)
    {
        if (fstat(mapping->fd, &st) != 0 || st.st_size <= offset)
            return NULL;
        size = (unsigned)(st.st_size - offset);
    }
    void *address = mmap(NULL, size, PROT_READ | PROT_WRITE, MAP_SHARED, mapping->fd, offset);
    if (address == MAP_FAILED)
        return NULL;
    view *v = malloc(sizeof(view));
    v->address = address;
    v->size = size;
    v->next = views;
    views = v;
    return address;
}

int UnmapViewOfFile(void *address)
{
    for (view **v = &views; *v; v = &(*v)->next)
    {
        if ((*v)->address == address)
        {
            view *found = *v;
            *v = found->next;
            munmap(found->address, found->size);
            free(found);
            return 1;
        }
    }
    return 0;
}

void *CreateEventA(void *attributes, int manualReset, int initialState, const char *name)
{
    char path[256];
    int creator = 1;
    posix_name(name, path);
    sem_t *event = sem_open(path, O_CREAT | O_EXCL, 0666, initialState ? 1 : 0);
    if (event == SEM_FAILED && errno == EEXIST)
    {
        creator = 0;
        event = sem_open(path, 0);
    }
    return event == SEM_FAILED ? NULL : new_handle(-1, event, creator, path);
}

void *OpenEventA(unsigned access, int inherit, const char *name)
{
    char path[256];
    posix_name(name, path);
    sem_t *event = sem_open(path, 0);
    return event == SEM_FAILED ? NULL : new_handle(-1, event, 0, path);
}

int SetEvent(handle *event)
{
    return event != NULL && event->event != NULL && sem_post(event->event) == 0;
}

unsigned WaitForSingleObject(handle *object, unsigned milliseconds)
{
    struct timespec until;
    if (object == NULL || object->event == NULL)
        return WAIT_TIMEOUT;
    if (milliseconds == INFINITE)
        return sem_wait(object->event) == 0 ? WAIT_OBJECT_0 : WAIT_TIMEOUT;
    clock_gettime(CLOCK_REALTIME, &until);
    until.tv_sec += milliseconds / 1000;
    until.tv_nsec += (long)(milliseconds % 1000) * 1000000L;
    if (until.tv_nsec >= 1000000000L)
    {
        until.tv_sec++;
        until.tv_nsec -= 1000000000L;
    }
    while (sem_timedwait(object->event, &until) != 0)
    {
        if (errno != EINTR)
            return WAIT_TIMEOUT;
    }
    return WAIT_OBJECT_0;
}

int CloseHandle(handle *object)
{
    if (object == NULL)
        return 0;
    if (object->event != NULL)
    {
        sem_close(object->event);
        if (object->creator)
            sem_unlink(object->name);
    }
    else
    {
        close(object->fd);
        if (object->creator)
            shm_unlink(object->name);
    }
    free(object);
    return 1;
}

void Sleep(unsigned milliseconds)
{
    usleep((useconds_t)milliseconds * 1000);
}

unsigned timeBeginPeriod(unsigned period)
{
    return 0;
}

unsigned timeEndPeriod(unsigned period)
{
    return 0;
}
