# Builds the program, its stand-ins and its tests, runs the tests, or starts the program under
# Mono with the stand-ins (see README.md).
APP_OUT  := src/CircleReaderUpdateTool/bin/Debug/net48
TEST_OUT := tests/CircleReaderUpdateTool.Tests/bin/Debug/net48
STUBS    := $(CURDIR)/build/stubs
READERS  := CIR315 PICC 0,2.50,MX00012345

# Mono loads the stand-in System.Management from MONO_PATH and libwinscard.so for winscard.dll
# from LD_LIBRARY_PATH.
export MONO_PATH       := $(STUBS)
export LD_LIBRARY_PATH := $(STUBS)

.PHONY: stubs test start

stubs:
	mkdir -p $(STUBS)
	gcc -shared -fPIC -o $(STUBS)/libwinscard.so stubs/winscard/winscard.c -lcrypto
	dotnet build stubs/System.Management/System.Management.csproj -nologo -v q -o $(STUBS)

# The console runner is started from the test output folder, which the program then takes for
# its own folder (Firmware, .config and Logs).
test: stubs
	dotnet build tests/CircleReaderUpdateTool.Tests/CircleReaderUpdateTool.Tests.csproj -nologo -v q
	xvfb-run -a mono $(TEST_OUT)/xunit.console.exe $(TEST_OUT)/CircleReaderUpdateTool.Tests.dll

start: stubs
	dotnet build src/CircleReaderUpdateTool/CircleReaderUpdateTool.csproj -nologo -v q
	mkdir -p $(APP_OUT)/Firmware
	cp -r stubs/Firmware/. $(APP_OUT)/Firmware/
	cd $(APP_OUT) && export WINSCARD_STUB_READERS="$${WINSCARD_STUB_READERS-$(READERS)}" && \
	  if [ -n "$$DISPLAY" ]; then mono CircleReaderUpdateTool.exe; else xvfb-run -a mono CircleReaderUpdateTool.exe; fi
