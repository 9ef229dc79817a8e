# make test: builds the program, its tests and the shell stand-ins, and runs the tests.
# make run: builds them and starts the program beside the explorer stand-in.
STUBS = stubs/libshell32.so stubs/explorer
XUNIT = $(HOME)/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
export LD_LIBRARY_PATH := $(CURDIR)/stubs

test: $(STUBS)
	dotnet build tests
	HOME=$$(mktemp -d) xvfb-run -a mono $(XUNIT) tests/bin/Debug/net48/disable_run.Tests.dll -parallel none

run: $(STUBS)
	dotnet build src
	stubs/explorer & mono src/bin/Debug/net48/disable_run.exe; kill $$! 2>/dev/null; true

stubs/libshell32.so: stubs/shell32.c
	gcc -shared -fPIC -o $@ $<

stubs/explorer: stubs/explorer.c
	gcc -o $@ $<
