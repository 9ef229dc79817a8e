/* Stand-in for the Windows shell's explorer process: it waits until it is ended. */
#include <unistd.h>

int main(void)
{
    for (;;)
        pause();
}
