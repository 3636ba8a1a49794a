# make test: builds everything and runs the tests
# make start [RACE=file]: the board on the stand-in console, playing the sample race or RACE
OUT   = src/bin/Debug/net48
STUBS = stubs/libptyioctl.so stubs/libuser32.so
RACE  = stubs/sample-race.txt
RUN   = LD_PRELOAD=$(CURDIR)/stubs/libptyioctl.so LD_LIBRARY_PATH=$(CURDIR)/stubs

stubs/lib%.so: stubs/%.c
	gcc -shared -fPIC -o $@ $< -ldl

test: $(STUBS)
	$(RUN) xvfb-run -a dotnet test tests

start: $(STUBS)
	dotnet build src
	port=$$(mktemp -u /tmp/scoreboard.XXXXXX); stubs/console.sh $$port $(RACE) & \
	while [ ! -e $$port ]; do sleep 0.2; done; $(RUN) mono $(OUT)/ScbdForm.exe $$port

.PHONY: test start
