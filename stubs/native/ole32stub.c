/* Stand-in for ole32's COM message filter registration (CoRegisterMessageFilter): there is no
   COM call queue here, so the filter is only kept (referenced) as the thread's current filter
   and the previous one handed back to the caller, as ole32 does. */
#include <stddef.h>
#include <stdint.h>

typedef uint32_t (*ref_fn)(void *self);

static __thread void *current_filter;

static void add_ref(void *unknown) { ((ref_fn)(*(void ***)unknown)[1])(unknown); }
static void release(void *unknown) { ((ref_fn)(*(void ***)unknown)[2])(unknown); }

int CoRegisterMessageFilter(void *new_filter, void **old_filter)
{
    void *previous = current_filter;
    if (new_filter != NULL)
        add_ref(new_filter);
    current_filter = new_filter;
    if (old_filter != NULL)
        *old_filter = previous;
    else if (previous != NULL)
        release(previous);
    return 0;
}
