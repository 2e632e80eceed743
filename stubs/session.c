/* Stand-in for Revit.exe and acad.exe (the CAD programs whose sessions VelsaBex runs): it stays
   running until it is killed, so the API can list, start and terminate it as a session. */
#include <unistd.h>

int main(void)
{
    for (;;)
        pause();
}
