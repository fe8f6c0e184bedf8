/*
 * Stand-in for MAPI32.DLL, the Simple MAPI of the Windows mail program, where Windows is missing.
 * It exports MAPISendMail over the same structures; instead of opening a compose window it appends
 * each mail it is handed (recipients, subject, body) to mapi-outbox.txt in the working directory,
 * and returns success. The tests build it with gcc as libMAPI32.DLL.so.
 */
#include <stdint.h>
#include <stdio.h>

#define SUCCESS_SUCCESS 0
#define MAPI_E_FAILURE 2

typedef struct
{
    uint32_t reserved;
    uint32_t recipClass;
    char *name;
    char *address;
    uint32_t entryIDSize;
    void *entryID;
} MapiRecipDesc;

typedef struct
{
    uint32_t reserved;
    char *subject;
    char *noteText;
    char *messageType;
    char *dateReceived;
    char *conversationID;
    uint32_t flags;
    MapiRecipDesc *originator;
    uint32_t recipCount;
    MapiRecipDesc *recips;
    uint32_t fileCount;
    void *files;
} MapiMessage;

uint32_t MAPISendMail(uintptr_t session, uintptr_t uiParam, MapiMessage *message, uint32_t flags, uint32_t reserved)
{
    FILE *outbox = fopen("mapi-outbox.txt", "a");
    if (outbox == NULL)
    {
        return MAPI_E_FAILURE;
    }

    for (uint32_t i = 0; i < message->recipCount; i++)
    {
        MapiRecipDesc *recipient = &message->recips[i];
        fprintf(outbox, "Recipient: %s\n", recipient->address != NULL ? recipient->address : recipient->name);
    }
    fprintf(outbox, "Subject: %s\n\n%s\n", message->subject != NULL ? message->subject : "",
            message->noteText != NULL ? message->noteText : "");

    fclose(outbox);
    return SUCCESS_SUCCESS;
}
