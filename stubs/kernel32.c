/* Stand-in for the part of Windows' kernel32 that MxClientConfiguration calls:
   SetComputerNameA. Mono sends kernel32.dll here through MxClientConfig.dll.config.
   As on Windows, a name refused for a computer gets 0 and changes nothing; a good one
   is recorded as the name for the next start, in ComputerName.txt in the working directory. */
#include <stdio.h>
#include <string.h>

int SetComputerNameA(const char *name)
{
    FILE *file;

    if (name == NULL || name[0] == '\0' || strlen(name) > 15 || strpbrk(name, " \\/:*?\"<>|,;") != NULL)
    {
        return 0;
    }

    file = fopen("ComputerName.txt", "w");
    if (file == NULL)
    {
        return 0;
    }
    fprintf(file, "%s\n", name);
    fclose(file);

    return 1;
}
