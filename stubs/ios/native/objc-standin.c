/*
 * Stand-in for the Objective-C runtime /usr/lib/libobjc.dylib together with the native SDK class
 * BGateDevice, as far as the iOS binding sends to them: sel_registerName, objc_getClass,
 * class_createInstance, objc_msgSend and objc_msgSendSuper. An object keeps, per property, the value its
 * setter "setX:" stores and gives it back from the getter "x", as a synthesized property does. The values
 * are strings: an NSString handle here is a plain C string (see NSString.CreateNative in the managed
 * stand-in), and the setter copies it, as a (copy) property setter copies the NSString it is given.
 * "init" answers the object itself. Any other selector ends the process, as an unrecognized selector
 * does on the real runtime. Built by the build of stubs/ios/iOS.Stub.csproj with the machine's cc.
 */
#include <ctype.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct objc_class
{
    char *name;
    struct objc_class *next;
} objc_class;

typedef struct property
{
    char *name;
    char *value;
    struct property *next;
} property;

typedef struct objc_object
{
    objc_class *isa;
    property *properties;
} objc_object;

/* The receiver and the class whose implementation a super send goes to. */
struct objc_super
{
    objc_object *receiver;
    objc_class *super_class;
};

typedef struct selector
{
    char *name;
    struct selector *next;
} selector;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static selector *selectors;
static objc_class *classes;

/* Selectors are unique names: the same name always gives the same handle. */
const char *sel_registerName(const char *name)
{
    selector *s;

    pthread_mutex_lock(&lock);
    for (s = selectors; s != NULL; s = s->next)
    {
        if (strcmp(s->name, name) == 0)
            break;
    }
    if (s == NULL)
    {
        s = calloc(1, sizeof(selector));
        s->name = strdup(name);
        s->next = selectors;
        selectors = s;
    }
    pthread_mutex_unlock(&lock);
    return s->name;
}

objc_class *objc_getClass(const char *name)
{
    objc_class *c;

    pthread_mutex_lock(&lock);
    for (c = classes; c != NULL; c = c->next)
    {
        if (strcmp(c->name, name) == 0)
            break;
    }
    if (c == NULL)
    {
        c = calloc(1, sizeof(objc_class));
        c->name = strdup(name);
        c->next = classes;
        classes = c;
    }
    pthread_mutex_unlock(&lock);
    return c;
}

objc_object *class_createInstance(objc_class *cls, size_t extraBytes)
{
    objc_object *obj = calloc(1, sizeof(objc_object) + extraBytes);

    obj->isa = cls;
    return obj;
}

static property *find_property(objc_object *self, const char *name)
{
    property *p;

    for (p = self->properties; p != NULL; p = p->next)
    {
        if (strcmp(p->name, name) == 0)
            return p;
    }
    return NULL;
}

static void *send(objc_object *self, const char *sel, void *arg1)
{
    size_t length = strlen(sel);
    property *p;

    /* A message to nil does nothing and answers nil. */
    if (self == NULL)
        return NULL;
    if (strcmp(sel, "init") == 0)
        return self;

    /* Getter "x": the value stored by "setX:", nil while none was set. */
    if (strchr(sel, ':') == NULL)
    {
        p = find_property(self, sel);
        return p != NULL ? p->value : NULL;
    }

    /* Setter "setX:" of property "x": keeps a copy of the string it is given. */
    if (length > 4 && strncmp(sel, "set", 3) == 0 && strchr(sel, ':') == sel + length - 1)
    {
        char *name = strndup(sel + 3, length - 4);

        name[0] = (char)tolower((unsigned char)name[0]);
        p = find_property(self, name);
        if (p == NULL)
        {
            p = calloc(1, sizeof(property));
            p->name = name;
            p->next = self->properties;
            self->properties = p;
        }
        else
        {
            free(name);
        }
        free(p->value);
        p->value = arg1 != NULL ? strdup((const char *)arg1) : NULL;
        return NULL;
    }

    fprintf(stderr, "-[%s %s]: unrecognized selector sent to instance %p\n", self->isa->name, sel, (void *)self);
    abort();
}

/*
 * The binding imports objc_msgSend under one C# signature per argument list. The forms the binding
 * sends through (no argument, one pointer argument) all pass their arguments in registers, so one
 * function taking at most one pointer serves them: a getter's unused third register is not read.
 */
void *objc_msgSend(objc_object *self, const char *sel, void *arg1)
{
    return send(self, sel, arg1);
}

void *objc_msgSendSuper(struct objc_super *super, const char *sel, void *arg1)
{
    return send(super->receiver, sel, arg1);
}
