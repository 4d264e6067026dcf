// Stand-in for the missing native engine soltanix_ffi (not the real engine): the cell layout
// object (per-axis cell sizes of a grid block), shared by grid.cpp, which makes it from a grid
// build, and by the slot code that resolves allow-all slots against it.
#pragma once
#include "ffi.h"

struct CellLayout : Object {
    std::vector<double> sizes[3];  // cell sizes along X, Y and Z, in grid order
};
